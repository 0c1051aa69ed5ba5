using IxmeZo.Mseries.ScheduleEditor;
using System;
using System.Runtime.InteropServices;

namespace IxmeZo.Mseries.Control
{
    /// <summary>
    /// This interface is used to control a configuration consisting of one or two
    /// monolithic players, and one virtual subchannel or multichannel.
    /// </summary>
    /// <remarks>
    /// The design concept of the interface is that is should be simple and convenient to use.
    /// Most clients will simply load a program into a single channel, preview or subchannel.
    /// 
    /// Easy things should be easy, and hard things should be possible. To maintain 
    /// this philosophy, in rare cases the API may provide more than one way to accomplish 
    /// the same thing. Usually there will be a simple, preferred way, and an alternate
    /// means for more esoteric purposes.
    /// 
    /// Error handling is simple. A method with no return value (void) usually just 
    /// raises an exception if there is a problem dispatching the command. A method 
    /// will normally return a result of some sort if it includes an argument that may 
    /// return semantic errors in the request, such as requesting a bad property name, 
    /// or specifying an invalid bin or storage volume.
    /// </remarks>
    [Guid("B21ECC45-7F39-45fa-9AD5-9400F72A85EF")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISimpleController2 : ITwoHeadPlayerRecorder
    {
        /// <summary>
        /// Retrieves a ScheduleEditor instance to allow editing of immediate or 
        /// future clip schedules.
        /// </summary>
        IScheduleEditor GetScheduleEditor();
    }

    /// <summary>
    /// This interface is used to access certain SimpleController options not normally
    /// exposed to remote clients, such as the ability to launch the scheduler.
    /// </summary>
    [Guid("26B5A0BD-F727-49bd-A1BE-CF9CC7280E6D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISimpleControllerAdmin : ISimpleController2
    {
        /// <summary>
        /// Starts the scheduler just like the supervisor toolbar button on the front panel.
        /// </summary>
        /// <param name="xml">Typically a very simple, short UI definition.</param>
        void StartScheduler(String xml);
    }
}
