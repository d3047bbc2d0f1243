using System;
using System.Reflection;

namespace Configurator.Common
{
	/// <summary>
	/// Used for collecting methods from inherited objects and resolving instance
	/// </summary>
	internal class CallInfo
	{
		/// <summary>
		/// What InvokeMember needs: Flags choose set or invoke, and Underlying is the target
		/// instance.
		/// </summary>
		public Type TheType;
		public BindingFlags Flags;
		public object Underlying;

		public CallInfo(Type _type,BindingFlags _flags, object _o)
		{
			TheType = _type;
			Flags = _flags;
			Underlying = _o;
		}
	}
}
