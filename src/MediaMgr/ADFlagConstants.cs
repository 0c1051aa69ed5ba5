/*
 * Groups named numeric flags for a directory object-picker query: downlevel filter values as uint
 * constants, and nested enums for object-type filters, query flags, scope types and scope flags.
 * Nothing here has behaviour. Within each group every value is a distinct bit, so values can be
 * combined with bitwise OR without overlapping. Callers reach the enums through the class, as
 * ADFlagConstants.DSOP_FILTER.
 */
using System;

namespace IxmeZo.Mseries.MediaMgr
{
	/// <summary>
	/// DirectoryServices COM SAPI Flags.
	/// </summary>
		public class ADFlagConstants
	{
	/****************************************************************************
	 * Constants for User filter ("downlevel").
	 ***************************************************************************/
		
	public const uint DSOP_DOWNLEVEL_FILTER_USERS =                 0x80000001;
	/// <summary>
	/// Every downlevel constant is the top bit 0x80000000 plus one distinct lower bit, so an OR
	/// such as USERS | LOCAL_GROUPS gives 0x80000003, keeping the top bit and both lower bits. They
	/// are plain uint constants rather than an enum member, so no cast is needed to combine them.
	/// </summary>
	public const uint DSOP_DOWNLEVEL_FILTER_LOCAL_GROUPS =          0x80000002;
	public const uint DSOP_DOWNLEVEL_FILTER_GLOBAL_GROUPS =         0x80000004;
	public const uint DSOP_DOWNLEVEL_FILTER_COMPUTERS =             0x80000008;
	public const uint DSOP_DOWNLEVEL_FILTER_WORLD =                 0x80000010;
	public const uint DSOP_DOWNLEVEL_FILTER_AUTHENTICATED_USER =    0x80000020;
	public const uint DSOP_DOWNLEVEL_FILTER_ANONYMOUS =             0x80000040;
	public const uint DSOP_DOWNLEVEL_FILTER_BATCH =                 0x80000080;
	public const uint DSOP_DOWNLEVEL_FILTER_CREATOR_OWNER =         0x80000100;
	public const uint DSOP_DOWNLEVEL_FILTER_CREATOR_GROUP =         0x80000200;
	public const uint DSOP_DOWNLEVEL_FILTER_DIALUP =                0x80000400;
	public const uint DSOP_DOWNLEVEL_FILTER_INTERACTIVE =           0x80000800;
	public const uint DSOP_DOWNLEVEL_FILTER_NETWORK =               0x80001000;
	public const uint DSOP_DOWNLEVEL_FILTER_SERVICE =               0x80002000;
	public const uint DSOP_DOWNLEVEL_FILTER_SYSTEM =                0x80004000;
	public const uint DSOP_DOWNLEVEL_FILTER_EXCLUDE_BUILTIN_GROUPS= 0x80008000;
	public const uint DSOP_DOWNLEVEL_FILTER_TERMINAL_SERVER=        0x80010000;
	public const uint DSOP_DOWNLEVEL_FILTER_ALL_WELLKNOWN_SIDS=     0x80020000;
	public const uint DSOP_DOWNLEVEL_FILTER_LOCAL_SERVICE=          0x80040000;
	public const uint DSOP_DOWNLEVEL_FILTER_NETWORK_SERVICE=        0x80080000;
	public const uint DSOP_DOWNLEVEL_FILTER_REMOTE_LOGON=           0x80100000;
		


	/*****************************************************************************
	 * Object types that can be retrieved.  This is the actual meat of the query.
	 ****************************************************************************/


	/// <summary>
	/// Constants denoting the possible combinations for object types & attributes.
	/// </summary>
	public enum DSOP_FILTER
	{
		/// <summary>
		/// Single bits from 0x1 to 0x800. The enum has no Flags attribute, so ToString on a
		/// combination such as USERS | BUILTIN_GROUPS prints the number 6 instead of the two names.
		/// </summary>
		INCLUDE_ADVANCED_VIEW = 0x00000001,
		USERS = 0x00000002,
		BUILTIN_GROUPS = 0x00000004,
		WELL_KNOWN_PRINCIPALS = 0x00000008,
		UNIVERSAL_GROUPS_DL = 0x00000010,
		UNIVERSAL_GROUPS_SE = 0x00000020,
		GLOBAL_GROUPS_DL = 0x00000040,
		GLOBAL_GROUPS_SE = 0x00000080,
		DOMAIN_LOCAL_GROUPS_DL = 0x00000100,
		DOMAIN_LOCAL_GROUPS_SE = 0x00000200,
		CONTACTS = 0x00000400,
		COMPUTERS = 0x00000800
	}



	/// <summary>
	/// Constants denoting the flags that can be sent (rather than just for filter).
	/// </summary>
	public enum DSOP_FLAG
	{
		/// <summary>
		/// Two independent bits; setting both gives 3.
		/// </summary>
		MULTISELECT                    = 0x00000001,
		SKIP_TARGET_COMPUTER_DC_CHECK  = 0x00000002
	}



    /****************************************************************************
     * Constants and structures for scope types.
     * These are flags that denote how to traverse a path.
    ***************************************************************************/


    public enum DSOP_SCOPE_TYPE
	{
		/// <summary>
		/// Each scope type is its own bit from 0x1 to 0x200, so several can be OR-ed into one value
		/// and each remains testable with a bitwise AND.
		/// </summary>
		TARGET_COMPUTER            = 0x00000001,
		UPLEVEL_JOINED_DOMAIN      = 0x00000002,
		DOWNLEVEL_JOINED_DOMAIN    = 0x00000004,
		ENTERPRISE_DOMAIN          = 0x00000008,
		GLOBAL_CATALOG             = 0x00000010,
		EXTERNAL_UPLEVEL_DOMAIN    = 0x00000020,
		EXTERNAL_DOWNLEVEL_DOMAIN  = 0x00000040,
		WORKGROUP                  = 0x00000080,
		USER_ENTERED_UPLEVEL_SCOPE = 0x00000100,
		USER_ENTERED_DOWNLEVEL_SCOPE=0x00000200
	}



    /// <summary>
    /// Also distinct bits, from 0x1 to 0x200, kept separate from DSOP_SCOPE_TYPE because the two
    /// enums reuse the same bit positions.
    /// </summary>
    public enum DSOP_SCOPE_FLAG
	{
		STARTING_SCOPE               = 0x00000001,
		WANT_PROVIDER_WINNT          = 0x00000002,
		WANT_PROVIDER_LDAP           = 0x00000004,
		WANT_PROVIDER_GC             = 0x00000008,
		WANT_SID_PATH                = 0x00000010,
		WANT_DOWNLEVEL_BUILTIN_PATH  = 0x00000020,
		DEFAULT_FILTER_USERS         = 0x00000040,
		DEFAULT_FILTER_GROUPS        = 0x00000080,
		DEFAULT_FILTER_COMPUTERS     = 0x00000100,
		DEFAULT_FILTER_CONTACTS      = 0x00000200
    }
	}
}
