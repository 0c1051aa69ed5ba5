using System;

namespace IxmeZo.Mseries.AppServer
{
    /// <summary>
    /// Summary description for ControlAccess.
    /// </summary>
    public class ControlAccess
    {
        /// <summary>
        /// Fixed at construction; the constructor accepts only 0 through AppServerMgr.ChannelCount
        /// minus one, and no setter exists.
        /// </summary>
        private int chanIndex;
        /// <summary>
        /// Starts empty, and the Protocol setter also accepts the empty string, so empty stays a
        /// valid state.
        /// </summary>
        private string protocol = "";
        private string chanLabel = "";
        private ControlBroker controlBroker;

        private IxmeZo.Mseries.Control.ISimpleController controller;


        public ControlAccess(int chanIndex, string chanLabel)
        {
            // With a ChannelCount of 4, indexes 0 to 3 pass, while 4 or -1 throws before any field
            // is set.
            if (chanIndex < 0 || chanIndex >= AppServerMgr.ChannelCount)
            {
                throw new System.ArgumentOutOfRangeException("chanIndex",
                "Channel index is outside the range of valid values.");
            }
            this.chanIndex = chanIndex;
            // The label is stored without any check.
            this.chanLabel = chanLabel;
        }

        public string Protocol
        {
            get
            {
                return this.protocol;
            }
            set
            {
                // Passing true to string.Compare ignores case, so "amp" and "AMP" both pass.
                if (value.Length == 0 || string.Compare(value, "Amp", true) == 0
                    || string.Compare(value, "Bvw", true) == 0 || string.Compare(value, "Vdcp", true) == 0 ||
                    string.Compare(value, "Native", true) == 0)
                {
                    // The value keeps the caller's casing, so "vdcp" is stored as "vdcp" and is
                    // not changed to "Vdcp".
                    this.protocol = value;
                }
                else
                {
                    throw new System.ArgumentException("Protocol can only be set to Amp, Bvw, Vdcp, or Native");
                }
            }
        }
        
        public int ChanIndex
        {
            get { return chanIndex; }
        }

        public string ChanLabel
        {
            get { return chanLabel; }
        }

        public ControlBroker ControlBroker
        {
            get { return controlBroker; }
            set { controlBroker = value; }
        }

        // Add public properties for Controller object.
        public IxmeZo.Mseries.Control.ISimpleController Controller 
        { 
            get { return controller; }
            set { controller = value; } 
        }
    }
}
