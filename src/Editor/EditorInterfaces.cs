/*
 * Declares COM-facing editing interfaces for tracks, events, sections, edits and extensions, each
 * with a fixed interface identifier and an IUnknown-based layout. Each derived interface also
 * lists all of its indirect bases, so a caller holding ISimpleEditor8 reaches every member
 * declared here. The interfaces hold no state or code; all behaviour lives in whatever object
 * implements them. No member uses PreserveSig, so COM sees each one as returning an HRESULT, and a
 * declared return value becomes its final out parameter.
 */
namespace IxmeZo.Mseries.Editor
{
  using System;
  using System.Runtime.InteropServices;

  /// <summary>
  /// The Guid is what QueryInterface matches, and member order within an interface fixes its COM
  /// slot order. Changing either one, or inserting a member mid-list, breaks any COM party built
  /// against the current layout.
  /// </summary>
  [Guid("50A25CA2-2CDB-43c3-BA89-2D8C587FF5DF")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface ITrackEditor: IEventEditor, ISimpleEditor, IDisposable
  {
    /// <summary>
    /// BSTR is already the COM default for string parameters. markIn, markOut and offset are
    /// object, so they cross as VARIANTs and the implementation decides which value types it
    /// accepts. Both outputs are out-only, so the caller's prior values are never sent.
    /// </summary>
    void AddTrack(string srcUri, string srcTrackUuid, object markIn, object markOut, object offset, [Out] out int trackIndex, [MarshalAs(UnmanagedType.BStr)]  [Out] out string trackUuid);
    void DeleteTrack(string trackUuid);
    void DuplicateTrack(string srcTrackUuid, [Out] out int trackIndex, [MarshalAs(UnmanagedType.BStr)]  [Out] out string trackUuid);
    string GetTrackXml(string typeSpec);
    void MoveTrack(string trackUuid, int destTrackIndex);
    void ReplaceTrack(string srcUri, object markIn, object markOut, object offset, string trackMaskXml);
    void SetTrackLabel(string trackUuid, string trackLabel);
  }

  /// <summary>
  /// Adds the ancillary-data members on top of ITrackEditor. Through ISimpleEditor2 it also brings
  /// in FromXml, SetProperty and the audio gain members.
  /// </summary>
  [Guid("40377B45-C96E-4481-8E3B-DC2F8EBD1607")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface ITrackEditor2: ISimpleEditor2, ITrackEditor, IEventEditor, ISimpleEditor, IDisposable
  {
    /// <summary>
    /// bMerge is declared int rather than bool, so it crosses as a 32-bit integer, not the
    /// VARIANT_BOOL that bool parameters elsewhere use by default.
    /// </summary>
    string MergeAncData(string strFile, int nFieldIn, int nFieldOut, object varOffset, int bMerge);
    void CommitAncData();
  }

  /// <summary>
  /// Events are addressed by a uuid string together with a section uuid and an integer layer, which
  /// the insert, copy and move members all take in that order.
  /// </summary>
  [Guid("162A4A4A-E40F-43e5-AA5D-0FD764C2F525")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IEventEditor: ISimpleEditor, IDisposable
  {
    string CopyEventFrom(string srcEventUuid, string srcUri, string sectionUuid, int layer, string beforeEventUuid);
    string CopyEventTo(string srcEventUuid, string destUri, string sectionUuid, int layer, string beforeEventUuid);
    void DeleteEvent(string eventUuid);
    void DeleteSection(string sectionUuid);
    /// <summary>
    /// The result is whatever the VARIANT carried, boxed as object, so its runtime type depends on
    /// the query and callers must cast accordingly.
    /// </summary>
    object GetEventProperty(string eventUuid, string propertyQuery);
    object GetSectionProperty(string sectionUuid, string propertyQuery);

    string InsertPlayEvent(string uri, string sectionUuid, int layer, string beforeEventUuid);

    string InsertSection(string beforeSectionUuid);
    void MoveEvent(string eventUuid, string destSectionUuid, int destLayer, string beforeUuid);
    void MoveSection(string sectionUuid, string beforeSectionUuid);
    void SetEventProperty(string eventUuid, string propertySpec, object property);
    void SetSectionProperty(string sectionUuid, string propertySpec, object property);
    string CopySectionFrom(string srcSectionUuid, string srcUri, string beforeSectionUuid);
  }

  [Guid("BCD6083C-851A-483f-A906-457D7EA5515C")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IEventEditor2: ITrackEditor2, ISimpleEditor2, ITrackEditor, IEventEditor, ISimpleEditor, IDisposable
  {
    string InsertPlayEventEx(string uri, string sectionUuid, int layer, string beforeEventUuid, object markIn, object markOut, object duration);
  }


  /// <summary>
  /// Root contract of the hierarchy, which every other interface here derives from, directly or
  /// through another.
  /// </summary>
  [Guid("F63AD2EE-2398-49c5-BDB8-C9E8944D9EC2")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface ISimpleEditor: IDisposable
  {
    /// <summary>
    /// A property getter occupies a slot at its declaration position, so IsActive and IsPending
    /// come before Attach in the layout.
    /// </summary>
    bool IsActive { get; }

    bool IsPending { get; }

    void Attach(string uri, int contextCookie);
    void ClearAllEdits();
    void ClearMarkIn();
    void ClearMarkOut();
    string CopyEditFrom(string fromEditUuid, string fromUri, string beforeEditUuid);
    string CopyEditTo(string editUuid, string toUri, string beforeEditUuid);

    string CreateExtension(string location, object pos, string creator, string sclass, string name, string version, object data);

    string CreateSubclip(string subclipUri, object markIn, object markOut);
    void CreateThumbnail(object thumbnailPos);
    void DeleteEdit(string editUuid);
    void DeleteExtension(string extensionUuid);
    void Detach();
    void EraseUnusedMedia();
    /// <summary>
    /// The position comes back through an out pointer. At the COM level this has the same shape as
    /// a retval, but callers see it as an out argument rather than a return value.
    /// </summary>
    void FindTimecodePos(object tc, [Out] out int pos);
    string GetEditAtPos(object timecode);
    object GetEditProperty(string editUuid, string propertyQuery);
    object GetExtensionData(string extensionUuid);
    object GetProperty(string propertyQuery);
    object GetThumbnailSample(int thumbnailPos);
    void GetXml(object type, [MarshalAs(UnmanagedType.BStr)] [Out] out string xmlData);
    /// <summary>
    /// count is ref, so the caller's value is passed in and the callee's value is copied back.
    /// maxCount travels in only.
    /// </summary>
    void GetXmlChanges(int maxCount, ref int count, [MarshalAs(UnmanagedType.BStr)] [Out] out string xmlData);

    string InsertBlack(string beforeEditUuid, object duration);
    string InsertEdit(string uri, string beforeEditUuid, object markIn, object markOut, object duration);
    void Rename(string name);
    void ReplaceEdit(string srcEditUuid, string srcEditUri, string destEditUuid);
    void SaveAs(string assetType, string uri);
    void SetAudioGain(int trackNum, float gain);
    void SetEditMarkIn(string editUuid, object markIn);
    void SetEditMarkOut(string editUuid, object markOut);
    void SetEditDuration(string editUuid, object duration);
    /// <summary>
    /// Under COM interop a bool parameter marshals as VARIANT_BOOL by default, unlike the plain int
    /// used for bMerge.
    /// </summary>
    void SetLock(bool bLock);
    void SetMarkIn(object markIn);
    void SetMarkOut(object markOut);
    void SetRepeat(bool repeat);
    void SetStartingTimecode(object timecode);
    void SetTrimLimits(int trimExtraIn, int trimExtraOut);
    void StripeTimecode(object timecode);
  }

  /// <summary>
  /// Guid parsing ignores case, so this lowercase identifier is handled like the uppercase ones.
  /// This interface derives from ITrackEditor and IEventEditor, not just from ISimpleEditor.
  /// </summary>
  [Guid("e7f430b6-8c13-47a9-8d17-514c0f11f828")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface ISimpleEditor2: ITrackEditor, IEventEditor, ISimpleEditor, IDisposable
  {
    void ClearAudioGain();
    void FromXml(string xml);
    float GetAudioGain(int trackNum);
    void SetProperty(string propertySpec, object property);
  }

  [Guid("EA639B22-281E-4b0c-B173-C296CA3A116E")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface ISimpleEditor3: IEventEditor2, ITrackEditor2, ISimpleEditor2, ITrackEditor, IEventEditor, ISimpleEditor, IDisposable
  {
    void CombineAllEdits();
    string CombineNextEdit(string editUuid);
    /// <summary>
    /// These out strings carry no MarshalAs, yet they still travel as BSTRs under the COM default.
    /// </summary>
    void SplitEditAtPos(object timecode, [Out] out string leftEditUuid, [Out] out string rightEditUuid);
  }

  [Guid("7A43409E-BFDB-4594-9B77-FE8B2C810F2E")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface ISimpleEditor4: ISimpleEditor3, IEventEditor2, ITrackEditor2, ISimpleEditor2, ITrackEditor, IEventEditor, ISimpleEditor, IDisposable
  {
    string CreateSubclipAngle(string srcUri, object markIn, object markOut, int angleIndex, bool primary, string hiliteId);
    void FromXmlEx(object type, string xml);
    string GetTimecodeSample(int mark);
  }

  [Guid("1AE50095-BA6E-4dfa-9C56-6145F32B11CC")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface ISimpleEditor5: ISimpleEditor4, ISimpleEditor3, IEventEditor2, ITrackEditor2, ISimpleEditor2, ITrackEditor, IEventEditor, ISimpleEditor, IDisposable
  {
    string CreateSubclipWithProperty(string srcUri, object markIn, object markOut, string propertySpec, object property);
    void ReplaceEditWithAsset(string uri, string editUuid, object markIn, object markOut, object duration);
  }

  [Guid("38373C9F-D8DE-4774-82C3-6149B2D242A5")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface ISimpleEditor6: ISimpleEditor5, ISimpleEditor4, ISimpleEditor3, IEventEditor2, ITrackEditor2, ISimpleEditor2, ITrackEditor, IEventEditor, ISimpleEditor, IDisposable
  {
    void CreateMarkerRef(int markerIn, int markerOut, string id);
    void DeleteMarkerRef(string id);
    void DeleteMarkerRefs(int startMark, int endMark);
  }

  [Guid("D595899A-58A8-44BF-944D-880F1F3C7A0D")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface ISimpleEditor7: ISimpleEditor6, ISimpleEditor5, ISimpleEditor4, ISimpleEditor3, IEventEditor2, ITrackEditor2, ISimpleEditor2, ITrackEditor, IEventEditor, ISimpleEditor, IDisposable
  {
    void CreateZoomPosition(string editId, int mark, float panX, float panY, float scale);
    void DeleteZoomPosition(string editId, int mark);
    void DeleteZoomPositions(string editId, int startMark, int endMark);
    string GetZoomPositions(string editId, int startMark, int endMark);
  }

  /// <summary>
  /// ITrackEditor3 is named first even though it is declared below. C# resolves base lists
  /// regardless of declaration order, and because ITrackEditor3 already extends ISimpleEditor7,
  /// this interface adds only the audio-mapping members.
  /// </summary>
  [Guid("A0F1114B-ADC2-4CAA-937E-0B14D11F8734")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface ISimpleEditor8: ITrackEditor3, ISimpleEditor7, ISimpleEditor6, ISimpleEditor5, ISimpleEditor4, ISimpleEditor3, IEventEditor2, ITrackEditor2, ISimpleEditor2, ITrackEditor, IEventEditor, ISimpleEditor, IDisposable
  {
		/// <summary>
		/// A C# out parameter is already out-only, so no [Out] attribute is needed here.
		/// </summary>
		void GetTrackIndexFromEmbeddedMapping(int iMoviePos, int iSrcTrackIndex, out int pTrackIndex);

		bool EventAtPosHasEmbeddedMapping(int iMoviePos);

		string GetAudioMapXmlString();

		/// <summary>
		/// Three results come back through out parameters. bPlaySilence marshals as VARIANT_BOOL,
		/// the same as the bool passed to SetAudioTrackMapping.
		/// </summary>
		void GetAudioTrackMapping(int iMoviePos, int iTrackIndex, out string strPrimaryTag, out string strSecondaryTag, out bool bPlaySilence);

		void SetAudioTrackMapping(int iMoviePos, int iTrackIndex, string strPrimaryTag, string strSecondaryTag, bool bPlaySilence);
  }

  /// <summary>
  /// Despite its name, this interface sits between ISimpleEditor7 and ISimpleEditor8 in the chain,
  /// carrying every ISimpleEditor7 member plus GetTrackUuid.
  /// </summary>
  [Guid("476DA7D9-1F83-49A1-91A5-51DA0403E63B")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface ITrackEditor3: ISimpleEditor7, ISimpleEditor6, ISimpleEditor5, ISimpleEditor4, ISimpleEditor3, IEventEditor2, ITrackEditor2, ISimpleEditor2, ITrackEditor, IEventEditor, ISimpleEditor, IDisposable
  {
    /// <summary>
    /// Takes a typeSpec string like GetTrackXml does, plus an integer track index, and returns the
    /// uuid as a string.
    /// </summary>
    string GetTrackUuid(string typeSpec, int trackIndex);
  }

} // End of namespace
