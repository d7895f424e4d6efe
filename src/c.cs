using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

// <CrtImplementationDetails>: the C++/CLI runtime's start and exit support.
namespace c
{
	// Holds one nh, the message of the start stage that is running.
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	[NativeCppClass]
	internal struct LanguageSupport
	{
	}

	internal static class Progress
	{
		internal enum State
		{
			Uninitialized,
			Started,
			Completed
		}
	}

	[Serializable]
	internal class ModuleLoadException : Exception
	{
		public const int HR_E_MODULELOAD = unchecked((int)0x8023E001);

		public ModuleLoadException(string message)
			: base(message)
		{
			HResult = HR_E_MODULELOAD;
		}

		public ModuleLoadException(string message, Exception innerException)
			: base(message, innerException)
		{
			HResult = HR_E_MODULELOAD;
		}

		protected ModuleLoadException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}

	/// <summary>
	/// A failure while cleaning up after a failed start: InnerException is the first failure and
	/// NestedException the one that followed it.
	/// </summary>
	[Serializable]
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
			: base(message, innerException)
		{
			NestedException = nestedException;
		}

		protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public Exception NestedException { get; set; }
	}

	/// <summary>
	/// A stack of EventHandlers that run last-registered first when the domain unloads or the
	/// process exits.
	/// </summary>
	internal class ModuleUninitializer : Stack
	{
		private static readonly object @lock = new object();

		internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

		private ModuleUninitializer()
		{
			EventHandler handler = new EventHandler(SingletonDomainUnload);
			AppDomain.CurrentDomain.DomainUnload += handler;
			AppDomain.CurrentDomain.ProcessExit += handler;
		}

		internal void AddHandler(EventHandler handler)
		{
			lock (@lock)
			{
				Push(handler);
			}
		}

		private void SingletonDomainUnload(object source, EventArgs arguments)
		{
			lock (@lock)
			{
				while (Count != 0)
				{
					((EventHandler)Pop())(source, arguments);
				}
			}
		}
	}

	// Marks this module for GetThisModuleHandle.
	internal class ThisModule
	{
	}
}
