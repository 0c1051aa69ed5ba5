/*
 * Declares enums for transfer progress and for network resource display kind, scope and type.
 * Members without explicit values count up from the one before.
 */
namespace IxmeZo.Mseries.TransferQueue {
    public enum FtpState {
        Pending,
        Transferring,
        Done,
        Error,
        Aborted,
        Initiating,
        Unknown
    }        

    public enum ResourceDisplaytype {
        Generic,
        Domain,
        Server,
        Share,
        File,
        Group,
        Network,
        Root,
        Shareadmin,
        Directory,
        Tree,
        Ndscontainer
    }

    public enum ResourceScope {
        /// <summary>
        /// Starts at 1, so GlobalNetwork is 2 and so on up to Context at 5.
        /// </summary>
        Connected = 1,
        GlobalNetwork,
        Remembered,
        Recent,
        Context
    }

    public enum ResourceType {
        Any,
        Disk,
        Print,
        /// <summary>
        /// Set explicitly to 8, so 3 to 7 have no name.
        /// </summary>
        Reserved = 8
    }
    
}
