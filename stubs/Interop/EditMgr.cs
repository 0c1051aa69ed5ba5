// Stand-in for the video engine's COM server EditMgr (the clip editor). Kept plain, not the
// engine: an editor holds one clip as a plain element tree (<Clip uri name> with Edit, Section,
// Event, Track, Extension and MarkerRef elements it was asked to make, each with a generated id),
// answers from that and writes it into Engine on SaveAs; anything else answers the empty value.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Interop.EditMgr
{
	public interface ISimpleEditor
	{
		void SetEditDuration(string editUuid, object duration);
		object GetProperty(string propertyQuery);
		string CreateExtension(string location, object pos, string creator, string sclass, string name, string version, object data);
		string CopyEditFrom(string fromEditUuid, string fromUri, string beforeEditUuid);
		void SetTrimLimits(int trimExtraIn, int trimExtraOut);
		string CreateSubclip(string subclipUri, object markIn, object markOut);
		void DeleteExtension(string extensionUuid);
		void SetMarkIn(object markIn);
		void GetXml(object type, ref object xmlData);
		void DeleteEdit(string editUuid);
		void ClearMarkOut();
		void ReplaceEdit(string srcEditUuid, string srcEditUri, string destEditUuid);
		object GetExtensionData(string extensionUuid);
		void SetStartingTimecode(object timecode);
		void SetAudioGain(int trackNum, float gain);
		void SetEditMarkIn(string editUuid, object markIn);
		string InsertBlack(string beforeEditUuid, object duration);
		void GetXmlChanges(int maxCount, ref int count, ref object xmlData);
		bool IsPending { get; }
		void CreateThumbnail(object thumbnailPos);
		void SetRepeat(bool repeat);
		void SaveAs(string assetType, string uri);
		object GetThumbnailSample(int thumbnailPos);
		void Rename(string name);
		void EraseUnusedMedia();
		bool IsActive { get; }
		void ClearMarkIn();
		void SetEditMarkOut(string editUuid, object markOut);
		void FindTimecodePos(object tc, out int pos);
		string CopyEditTo(string editUuid, string toUri, string beforeEditUuid);
		string GetEditAtPos(object timecode);
		void ClearAllEdits();
		object GetEditProperty(string editUuid, string propertyQuery);
		void StripeTimecode(object timecode);
		void SetLock(bool bLock);
		string InsertEdit(string uri, string beforeEditUuid, object markIn, object markOut, object duration);
		void SetMarkOut(object markOut);
		void Detach();
	}

	public interface ISimpleEditor2
	{
		void ClearAudioGain();
		void FromXml(object xml);
		float GetAudioGain(int trackNum);
		void SetProperty(string propertySpec, object property);
	}

	public interface ISimpleEditor3
	{
		void CombineAllEdits();
		string CombineNextEdit(string editUuid);
		void SplitEditAtPos(object timecode, out string leftEditUuid, out string rightEditUuid);
	}

	public interface ISimpleEditor4
	{
		string CreateSubclipAngle(string subclipUri, object markIn, object markOut, int angleIndex, bool primary, string hiliteId);
		void FromXmlEx(object type, object xml);
		string GetTimecodeSample(int mark);
	}

	public interface ISimpleEditor5
	{
		string CreateSubclipWithProperty(string subclipUri, object markIn, object markOut, string propertySpec, object property);
		void ReplaceEditWithAsset(string uri, string editUuid, object markIn, object markOut, object duration);
	}

	public interface ISimpleEditor6
	{
		void CreateMarkerRef(int markerIn, int markerOut, string id);
		void DeleteMarkerRef(string id);
		void DeleteMarkerRefs(int startMark, int endMark);
	}

	public interface ISimpleEditor7
	{
		void CreateZoomPosition(string editId, int mark, float panX, float panY, float scale);
		void DeleteZoomPosition(string editId, int mark);
		void DeleteZoomPositions(string editId, int startMark, int endMark);
		string GetZoomPositions(string editId, int startMark, int endMark);
	}

	public interface ISimpleEditor8
	{
		void GetTrackIndexFromEmbeddedMapping(int iMoviePos, int iSrcTrackIndex, out int pTrackIndex);
		int EventAtPosHasEmbeddedMapping(int iMoviePos);
		string GetAudioMapXmlString();
		void GetAudioTrackMapping(int iMoviePos, int iTrackIndex, out string strPrimaryTag, out string strSecondaryTag, out int nPlaySilence);
		void SetAudioTrackMapping(int iMoviePos, int iTrackIndex, string strPrimaryTag, string strSecondaryTag, int bPlaySilence);
	}

	public interface IEventEditor
	{
		string InsertPlayEvent(string uri, string sectionUuid, int layer, string beforeEventUuid);
		void SetEventProperty(string eventUuid, string propertySpec, object property);
		object GetEventProperty(string eventUuid, string propertyQuery);
		void SetSectionProperty(string sectionUuid, string propertySpec, object property);
		object GetSectionProperty(string sectionUuid, string propertyQuery);
		void DeleteEvent(string eventUuid);
		void DeleteSection(string sectionUuid);
		string InsertSection(string beforeSectionUuid);
		string CopyEventTo(string srcEventUuid, string destUri, string sectionUuid, int layer, string beforeEventUuid);
		string CopySectionFrom(string srcSectionUuid, string srcUri, string beforeSectionUuid);
		string CopyEventFrom(string srcEventUuid, string srcUri, string sectionUuid, int layer, string beforeEventUuid);
		void MoveEvent(string eventUuid, string destSectionUuid, int destLayer, string beforeUuid);
		void MoveSection(string sectionUuid, string beforeSectionUuid);
	}

	public interface IEventEditor2
	{
		string InsertPlayEventEx(string uri, string sectionUuid, int layer, string beforeEventUuid, object markIn, object markOut, object duration);
	}

	public interface ITrackEditor
	{
		void MoveTrack(string trackUuid, int destTrackIndex);
		void DeleteTrack(string trackUuid);
		void SetTrackLabel(string trackUuid, string trackLabel);
		void DuplicateTrack(string srcTrackUuid, out int trackIndex, out string trackUuid);
		string GetTrackXml(string typeSpec);
		void AddTrack(string srcUri, string srcTrackUuid, object markIn, object markOut, object offset, out int trackIndex, out string trackUuid);
		void ReplaceTrack(string srcUri, object markIn, object markOut, object offset, string trackMaskXml);
	}

	public interface ITrackEditor2
	{
		string MergeAncData(string strFile, int nFieldIn, int nFieldOut, object varOffset, int bMerge);
		void CommitAncData();
	}

	public interface ITrackEditor3
	{
		string GetTrackUuid(string typeSpec, int trackIndex);
	}

	public interface IAppServerLogOwner
	{
		void SetOwnerInfo(string suite, string user, string app, string appServerUuid, int chanMask, int userToken);
	}

	// Made by the controller (one per head) and the media manager. mode is the media manager's open
	// mode (0 read only). "readOnly" is true while an editor opened earlier holds the clip for writing.
	public class SimpleEditorClass : MarshalByRefObject, ISimpleEditor, ISimpleEditor2, ISimpleEditor3, ISimpleEditor4,
		ISimpleEditor5, ISimpleEditor6, ISimpleEditor7, ISimpleEditor8, IEventEditor, IEventEditor2, ITrackEditor,
		ITrackEditor2, ITrackEditor3, IAppServerLogOwner
	{
		private string uri;
		private readonly int mode;
		private XElement clip;
		private bool locked, detached;
		// Typed values as they were set, by item id + "\n" + name (the clip itself has id "").
		private readonly Dictionary<string, object> props = new Dictionary<string, object>();
		private readonly Dictionary<int, float> gains = new Dictionary<int, float>();
		private readonly Dictionary<(int, int), (string, string, int)> audioMap = new Dictionary<(int, int), (string, string, int)>();
		private string suite, user, app, appServerUuid;
		private int chanMask;

		internal SimpleEditorClass(string uri, int mode, string assetId)
		{
			lock (Engine.Sync)
			{
				this.uri = uri == null ? null : Engine.Norm(uri);
				this.mode = mode;
				clip = Engine.LoadClip(this.uri);
				if (assetId != null)
				{
					Set(clip, "", "assetId", assetId);
				}
				Engine.OpenEditors.Add(this);
			}
		}

		internal bool Detached => detached;

		private T Locked<T>(Func<T> f)
		{
			lock (Engine.Sync)
			{
				Live();
				return f();
			}
		}

		private void Locked(Action a)
		{
			lock (Engine.Sync)
			{
				Live();
				a();
			}
		}

		private void Live()
		{
			if (detached)
			{
				throw new InvalidOperationException("editor is detached");
			}
		}

		private bool Same(string other) => string.IsNullOrEmpty(other) || string.Equals(Engine.Norm(other), uri, StringComparison.OrdinalIgnoreCase);

		// This editor's clip for its own uri, else the clip saved for the other uri.
		private XElement ClipOf(string other) => Same(other) ? clip : Engine.LoadClip(other);

		private void Keep(string other, XElement target)
		{
			if (target != clip)
			{
				Engine.SaveClip(other, target);
			}
		}

		private XElement Find(string id) => Find(clip, id);

		private static XElement Find(XElement root, string id) => root.Descendants().FirstOrDefault(e => (string)e.Attribute("id") == id) ?? throw new ArgumentException("no item with id " + id);

		private static XElement Section(XElement root, string sectionUuid) => string.IsNullOrEmpty(sectionUuid) ? root : Find(root, sectionUuid);

		private static string Put(XElement parent, XElement e, string beforeId)
		{
			if (string.IsNullOrEmpty(beforeId))
			{
				parent.Add(e);
			}
			else
			{
				Find(parent.AncestorsAndSelf().Last(), beforeId).AddBeforeSelf(e);
			}
			return (string)e.Attribute("id");
		}

		private static XElement Item(string name, params object[] pairs)
		{
			XElement e = new XElement(name, new XAttribute("id", Engine.NewId()));
			for (int i = 0; i < pairs.Length; i += 2)
			{
				Attr(e, (string)pairs[i], pairs[i + 1]);
			}
			return e;
		}

		private static XElement Copy(XElement source)
		{
			XElement c = new XElement(source);
			foreach (XElement e in c.DescendantsAndSelf().Where(d => d.Attribute("id") != null))
			{
				e.SetAttributeValue("id", Engine.NewId());
			}
			return c;
		}

		private static void Attr(XElement e, string name, object value) => e.SetAttributeValue(Engine.Name(name), value == null ? null : Engine.Text(value));

		private void Set(XElement e, string id, string name, object value)
		{
			props[id + "\n" + name] = value;
			Attr(e, name, value);
		}

		private object Get(XElement e, string id, string name) => props.TryGetValue(id + "\n" + name, out object v) ? v : (string)e.Attribute(Engine.Name(name));

		private void SetOn(string id, string name, object value) => Locked(() => Set(Find(id), id, name, value));

		private object GetOn(string id, string name) => Locked(() => Get(Find(id), id, name));

		private void SetClip(string name, object value) => Locked(() => Set(clip, "", name, value));

		private void Remove(string id) => Locked(() => Find(id).Remove());

		private IEnumerable<XElement> Tracks => clip.Elements("Track");

		private IEnumerable<XElement> Zooms(string editId, int startMark, int endMark) => Find(editId).Elements("ZoomPosition").Where(z => (int)z.Attribute("mark") >= startMark && (int)z.Attribute("mark") <= endMark);

		private string Subclip(string subclipUri, XElement edit, string propertySpec, object property) => Locked(() =>
		{
			string u = Engine.Norm(subclipUri);
			XElement sub = new XElement("Clip", new XAttribute("uri", u), new XAttribute("name", Engine.Leaf(u)), edit);
			if (propertySpec != null)
			{
				Attr(sub, propertySpec, property);
			}
			Engine.SaveClip(u, sub);
			return u;
		});

		private bool ReadOnly()
		{
			int i = Engine.OpenEditors.IndexOf(this);
			return uri != null && Engine.OpenEditors.Take(Math.Max(i, 0)).Any(e => e.mode != 0 && string.Equals(e.uri, uri, StringComparison.OrdinalIgnoreCase));
		}

		// ISimpleEditor
		public void SetEditDuration(string editUuid, object duration) => SetOn(editUuid, "duration", duration);

		public object GetProperty(string propertyQuery) => Locked(() =>
		{
			switch (propertyQuery)
			{
				case "locked":
					return locked;
				case "readOnly":
					return ReadOnly();
				default:
					return Get(clip, "", propertyQuery);
			}
		});

		public string CreateExtension(string location, object pos, string creator, string sclass, string name, string version, object data) => Locked(() =>
		{
			XElement e = Item("Extension", "location", location, "pos", pos, "creator", creator, "class", sclass, "name", name, "version", version);
			string id = (string)e.Attribute("id");
			props[id + "\ndata"] = data;
			e.Value = Engine.Text(data) ?? "";
			clip.Add(e);
			return id;
		});

		public string CopyEditFrom(string fromEditUuid, string fromUri, string beforeEditUuid) => Locked(() => Put(clip, Copy(Find(ClipOf(fromUri), fromEditUuid)), beforeEditUuid));

		public void SetTrimLimits(int trimExtraIn, int trimExtraOut)
		{
			SetClip("trimExtraIn", trimExtraIn);
			SetClip("trimExtraOut", trimExtraOut);
		}

		public string CreateSubclip(string subclipUri, object markIn, object markOut) => Subclip(subclipUri, Item("Edit", "uri", uri, "markIn", markIn, "markOut", markOut), null, null);

		public void DeleteExtension(string extensionUuid) => Remove(extensionUuid);

		public void SetMarkIn(object markIn) => SetClip("markIn", markIn);

		public void GetXml(object type, ref object xmlData)
		{
			xmlData = Locked(() => clip.ToString(SaveOptions.DisableFormatting));
		}

		public void DeleteEdit(string editUuid) => Remove(editUuid);

		public void ClearMarkOut() => SetClip("markOut", null);

		public void ReplaceEdit(string srcEditUuid, string srcEditUri, string destEditUuid) => Locked(() =>
		{
			XElement c = Copy(Find(ClipOf(srcEditUri), srcEditUuid));
			c.SetAttributeValue("id", destEditUuid);
			Find(destEditUuid).ReplaceWith(c);
		});

		public object GetExtensionData(string extensionUuid) => Locked(() => props.TryGetValue(extensionUuid + "\ndata", out object v) ? v : Find(extensionUuid).Value);

		public void SetStartingTimecode(object timecode) => SetClip("startingTimecode", timecode);

		public void SetAudioGain(int trackNum, float gain) => Locked(() => gains[trackNum] = gain);

		public void SetEditMarkIn(string editUuid, object markIn) => SetOn(editUuid, "markIn", markIn);

		public string InsertBlack(string beforeEditUuid, object duration) => Locked(() => Put(clip, Item("Edit", "black", true, "duration", duration), beforeEditUuid));

		public void GetXmlChanges(int maxCount, ref int count, ref object xmlData)
		{
			count = 0;
			xmlData = "";
		}

		public bool IsPending => false;

		public void CreateThumbnail(object thumbnailPos) => SetClip("thumbnailPos", thumbnailPos);

		public void SetRepeat(bool repeat) => SetClip("repeat", repeat);

		public void SaveAs(string assetType, string uri) => Locked(() =>
		{
			this.uri = Engine.Norm(uri);
			Attr(clip, "uri", this.uri);
			Attr(clip, "name", Engine.Leaf(this.uri));
			if (!string.IsNullOrEmpty(assetType))
			{
				Attr(clip, "assetType", assetType);
			}
			Engine.SaveClip(this.uri, clip);
			if (props.TryGetValue("\nassetId", out object id))
			{
				Engine.FindAsset(this.uri).Id = Engine.Text(id);
			}
		});

		public object GetThumbnailSample(int thumbnailPos) => null;

		public void Rename(string name) => Locked(() =>
		{
			if (uri != null)
			{
				string newUri = Engine.Sibling(uri, name);
				if (Engine.FindAsset(uri) != null)
				{
					Engine.CopyAsset(uri, newUri, true);
				}
				uri = Engine.Norm(newUri);
				Attr(clip, "uri", uri);
			}
			Attr(clip, "name", name);
		});

		public void EraseUnusedMedia()
		{
		}

		public bool IsActive => !detached;

		public void ClearMarkIn() => SetClip("markIn", null);

		public void SetEditMarkOut(string editUuid, object markOut) => SetOn(editUuid, "markOut", markOut);

		public void FindTimecodePos(object tc, out int pos)
		{
			pos = 0;
		}

		public string CopyEditTo(string editUuid, string toUri, string beforeEditUuid) => Locked(() =>
		{
			XElement target = ClipOf(toUri);
			string id = Put(target, Copy(Find(editUuid)), beforeEditUuid);
			Keep(toUri, target);
			return id;
		});

		public string GetEditAtPos(object timecode) => "";

		public void ClearAllEdits() => Locked(() => clip.Descendants("Edit").Remove());

		public object GetEditProperty(string editUuid, string propertyQuery) => GetOn(editUuid, propertyQuery);

		public void StripeTimecode(object timecode) => SetClip("stripeTimecode", timecode);

		public void SetLock(bool bLock) => Locked(() => locked = bLock);

		public string InsertEdit(string uri, string beforeEditUuid, object markIn, object markOut, object duration) => Locked(() => Put(clip, Item("Edit", "uri", uri, "markIn", markIn, "markOut", markOut, "duration", duration), beforeEditUuid));

		public void SetMarkOut(object markOut) => SetClip("markOut", markOut);

		public void Detach()
		{
			lock (Engine.Sync)
			{
				detached = true;
				Engine.OpenEditors.Remove(this);
			}
		}

		// ISimpleEditor2
		public void ClearAudioGain() => Locked(() => gains.Clear());

		public void FromXml(object xml) => Locked(() =>
		{
			clip = XElement.Parse(Engine.Text(xml));
			props.Clear();
		});

		public float GetAudioGain(int trackNum) => Locked(() => gains.TryGetValue(trackNum, out float g) ? g : 0);

		public void SetProperty(string propertySpec, object property) => SetClip(propertySpec, property);

		// ISimpleEditor3
		public void CombineAllEdits()
		{
		}

		public string CombineNextEdit(string editUuid) => editUuid;

		public void SplitEditAtPos(object timecode, out string leftEditUuid, out string rightEditUuid)
		{
			leftEditUuid = "";
			rightEditUuid = "";
		}

		// ISimpleEditor4
		public string CreateSubclipAngle(string subclipUri, object markIn, object markOut, int angleIndex, bool primary, string hiliteId) => Subclip(subclipUri, Item("Edit", "uri", uri, "markIn", markIn, "markOut", markOut, "angleIndex", angleIndex, "primary", primary, "hiliteId", hiliteId), null, null);

		public void FromXmlEx(object type, object xml) => FromXml(xml);

		public string GetTimecodeSample(int mark) => "";

		// ISimpleEditor5
		public string CreateSubclipWithProperty(string subclipUri, object markIn, object markOut, string propertySpec, object property) => Subclip(subclipUri, Item("Edit", "uri", uri, "markIn", markIn, "markOut", markOut), propertySpec, property);

		public void ReplaceEditWithAsset(string uri, string editUuid, object markIn, object markOut, object duration) => Locked(() =>
		{
			XElement e = Find(editUuid);
			Set(e, editUuid, "uri", uri);
			Set(e, editUuid, "markIn", markIn);
			Set(e, editUuid, "markOut", markOut);
			Set(e, editUuid, "duration", duration);
		});

		// ISimpleEditor6
		public void CreateMarkerRef(int markerIn, int markerOut, string id) => Locked(() => clip.Add(new XElement("MarkerRef", new XAttribute("id", id ?? Engine.NewId()), new XAttribute("markIn", markerIn), new XAttribute("markOut", markerOut))));

		public void DeleteMarkerRef(string id) => Remove(id);

		public void DeleteMarkerRefs(int startMark, int endMark) => Locked(() => clip.Elements("MarkerRef").Where(m => (int)m.Attribute("markIn") >= startMark && (int)m.Attribute("markOut") <= endMark).Remove());

		// ISimpleEditor7
		public void CreateZoomPosition(string editId, int mark, float panX, float panY, float scale) => Locked(() =>
		{
			Zooms(editId, mark, mark).Remove();
			Find(editId).Add(new XElement("ZoomPosition", new XAttribute("mark", mark), new XAttribute("panX", panX), new XAttribute("panY", panY), new XAttribute("scale", scale)));
		});

		public void DeleteZoomPosition(string editId, int mark) => Locked(() => Zooms(editId, mark, mark).Remove());

		public void DeleteZoomPositions(string editId, int startMark, int endMark) => Locked(() => Zooms(editId, startMark, endMark).Remove());

		public string GetZoomPositions(string editId, int startMark, int endMark) => Locked(() => new XElement("ZoomPositions", Zooms(editId, startMark, endMark)).ToString(SaveOptions.DisableFormatting));

		// ISimpleEditor8
		public void GetTrackIndexFromEmbeddedMapping(int iMoviePos, int iSrcTrackIndex, out int pTrackIndex)
		{
			pTrackIndex = 0;
		}

		public int EventAtPosHasEmbeddedMapping(int iMoviePos) => 0;

		public string GetAudioMapXmlString() => Locked(() => new XElement("AudioMap", audioMap.Select(m => new XElement("Mapping",
			new XAttribute("moviePos", m.Key.Item1), new XAttribute("trackIndex", m.Key.Item2), new XAttribute("primaryTag", m.Value.Item1 ?? ""),
			new XAttribute("secondaryTag", m.Value.Item2 ?? ""), new XAttribute("playSilence", m.Value.Item3)))).ToString(SaveOptions.DisableFormatting));

		public void GetAudioTrackMapping(int iMoviePos, int iTrackIndex, out string strPrimaryTag, out string strSecondaryTag, out int nPlaySilence)
		{
			(string, string, int) m;
			lock (Engine.Sync)
			{
				audioMap.TryGetValue((iMoviePos, iTrackIndex), out m);
			}
			strPrimaryTag = m.Item1 ?? "";
			strSecondaryTag = m.Item2 ?? "";
			nPlaySilence = m.Item3;
		}

		public void SetAudioTrackMapping(int iMoviePos, int iTrackIndex, string strPrimaryTag, string strSecondaryTag, int bPlaySilence) => Locked(() => audioMap[(iMoviePos, iTrackIndex)] = (strPrimaryTag, strSecondaryTag, bPlaySilence));

		// IEventEditor, IEventEditor2
		public string InsertPlayEvent(string uri, string sectionUuid, int layer, string beforeEventUuid) => Locked(() => Put(Section(clip, sectionUuid), Item("Event", "uri", uri, "layer", layer), beforeEventUuid));

		public void SetEventProperty(string eventUuid, string propertySpec, object property) => SetOn(eventUuid, propertySpec, property);

		public object GetEventProperty(string eventUuid, string propertyQuery) => GetOn(eventUuid, propertyQuery);

		public void SetSectionProperty(string sectionUuid, string propertySpec, object property) => SetOn(sectionUuid, propertySpec, property);

		public object GetSectionProperty(string sectionUuid, string propertyQuery) => GetOn(sectionUuid, propertyQuery);

		public void DeleteEvent(string eventUuid) => Remove(eventUuid);

		public void DeleteSection(string sectionUuid) => Remove(sectionUuid);

		public string InsertSection(string beforeSectionUuid) => Locked(() => Put(clip, Item("Section"), beforeSectionUuid));

		public string CopyEventTo(string srcEventUuid, string destUri, string sectionUuid, int layer, string beforeEventUuid) => Locked(() =>
		{
			XElement target = ClipOf(destUri), e = Copy(Find(srcEventUuid));
			Attr(e, "layer", layer);
			string id = Put(Section(target, sectionUuid), e, beforeEventUuid);
			Keep(destUri, target);
			return id;
		});

		public string CopySectionFrom(string srcSectionUuid, string srcUri, string beforeSectionUuid) => Locked(() => Put(clip, Copy(Find(ClipOf(srcUri), srcSectionUuid)), beforeSectionUuid));

		public string CopyEventFrom(string srcEventUuid, string srcUri, string sectionUuid, int layer, string beforeEventUuid) => Locked(() =>
		{
			XElement e = Copy(Find(ClipOf(srcUri), srcEventUuid));
			Attr(e, "layer", layer);
			return Put(Section(clip, sectionUuid), e, beforeEventUuid);
		});

		public void MoveEvent(string eventUuid, string destSectionUuid, int destLayer, string beforeUuid) => Locked(() =>
		{
			XElement e = Find(eventUuid);
			e.Remove();
			Attr(e, "layer", destLayer);
			Put(Section(clip, destSectionUuid), e, beforeUuid);
		});

		public void MoveSection(string sectionUuid, string beforeSectionUuid) => Locked(() =>
		{
			XElement e = Find(sectionUuid);
			e.Remove();
			Put(clip, e, beforeSectionUuid);
		});

		public string InsertPlayEventEx(string uri, string sectionUuid, int layer, string beforeEventUuid, object markIn, object markOut, object duration) => Locked(() => Put(Section(clip, sectionUuid), Item("Event", "uri", uri, "layer", layer, "markIn", markIn, "markOut", markOut, "duration", duration), beforeEventUuid));

		// ITrackEditor, ITrackEditor2, ITrackEditor3
		public void MoveTrack(string trackUuid, int destTrackIndex) => Locked(() =>
		{
			XElement t = Find(trackUuid);
			t.Remove();
			List<XElement> tracks = Tracks.ToList();
			if (destTrackIndex >= 0 && destTrackIndex < tracks.Count)
			{
				tracks[destTrackIndex].AddBeforeSelf(t);
			}
			else
			{
				clip.Add(t);
			}
		});

		public void DeleteTrack(string trackUuid) => Remove(trackUuid);

		public void SetTrackLabel(string trackUuid, string trackLabel) => SetOn(trackUuid, "label", trackLabel);

		public void DuplicateTrack(string srcTrackUuid, out int trackIndex, out string trackUuid)
		{
			lock (Engine.Sync)
			{
				Live();
				XElement t = Copy(Find(srcTrackUuid));
				clip.Add(t);
				trackIndex = Tracks.Count() - 1;
				trackUuid = (string)t.Attribute("id");
			}
		}

		public string GetTrackXml(string typeSpec) => Locked(() => new XElement("Tracks", Tracks).ToString(SaveOptions.DisableFormatting));

		public void AddTrack(string srcUri, string srcTrackUuid, object markIn, object markOut, object offset, out int trackIndex, out string trackUuid)
		{
			lock (Engine.Sync)
			{
				Live();
				XElement t = Item("Track", "uri", srcUri, "srcTrack", srcTrackUuid, "markIn", markIn, "markOut", markOut, "offset", offset);
				clip.Add(t);
				trackIndex = Tracks.Count() - 1;
				trackUuid = (string)t.Attribute("id");
			}
		}

		public void ReplaceTrack(string srcUri, object markIn, object markOut, object offset, string trackMaskXml)
		{
		}

		public string MergeAncData(string strFile, int nFieldIn, int nFieldOut, object varOffset, int bMerge) => "";

		public void CommitAncData()
		{
		}

		public string GetTrackUuid(string typeSpec, int trackIndex) => Locked(() => (string)Tracks.ElementAtOrDefault(trackIndex)?.Attribute("id") ?? "");

		// IAppServerLogOwner: kept, not checked.
		public void SetOwnerInfo(string suite, string user, string app, string appServerUuid, int chanMask, int userToken)
		{
			this.suite = suite;
			this.user = user;
			this.app = app;
			this.appServerUuid = appServerUuid;
			this.chanMask = chanMask;
		}
	}
}
