/*
 * Declares three exception types that carry only a message. Each is [Serializable] and has the
 * protected (SerializationInfo, StreamingContext) constructor, which the runtime needs to rebuild
 * it after it crosses a remoting boundary back to the caller.
 */
using System;
using System.Runtime.Serialization;

namespace IxmeZo.Mseries.Security
{
	[Serializable]
	public class NotInRoleException : Exception
	{
		public NotInRoleException(string message) : base(message) {}
		protected NotInRoleException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}

	[Serializable]
	public class AuthenticationException : Exception
	{
		public AuthenticationException(string message) : base(message) {}
		protected AuthenticationException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}

	[Serializable]
	public class ImpersonationException : Exception
	{
		public ImpersonationException(string message) : base(message) {}
		protected ImpersonationException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}
}
