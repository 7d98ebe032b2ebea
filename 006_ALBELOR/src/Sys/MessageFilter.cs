using System;
using System.Runtime.InteropServices;

namespace ALBELOR.Sys
{
		// STA ERROR WORKAROUND
		/// <summary> 
		/// Implements the IOleMessageFilter interface. 
		/// </summary> 
		internal class MessageFilter : IOleMessageFilter
		{
			//
			// Class containing the IOleMessageFilter
			// thread error-handling functions.
        
			// Start the filter.
			/// <summary> Registers the message filter. </summary> 
			/// <remarks> This call will replace any other message filter. 
			///           one should try avoid to overwrite an existing message filter. </remarks> 
			public static void Register()
			{
				// Replaces whatever filter the calling thread had. The previous filter is dropped
				// and never restored.
				IOleMessageFilter newFilter = new MessageFilter(); 
				IOleMessageFilter oldFilter = null;
				CoRegisterMessageFilter(newFilter, out oldFilter);
			}    
 
			// Done with the filter, close it.
			/// <summary> Removes the registered message filter. </summary> 
			/// <remarks> Remember to call this function before shutting down
			///           your application or COM-threads calling your app, might fail. </remarks> 
			public static void Revoke()
			{
				IOleMessageFilter oldFilter = null;
				// Filters are per thread, so passing null only clears the filter of the calling
				// thread. Call this on the thread that ran Register.
				CoRegisterMessageFilter(null, out oldFilter);
			}

			//
			// IOleMessageFilter functions.
			//

			/// <summary> Called when an incoming call is received on the thread's COM server. </summary> 
			/// <remarks> The callee can cause the rejection, and the condition that prompted the call to be 
			///           reported to the user, by returning SERVERCALL_RETRYLATER from this function. </remarks> 
			int IOleMessageFilter.HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo)
			{
				// Return the flag SERVERCALL_ISHANDLED.
				return 0;
			}

			/// <summary> The retry-call function is called when an outgoing call is rejected by its callee with the condition SERVERCALL_RETRYLATER. </summary> 
			/// <remarks> This function is used to implement a strategy for retrying a refused COM call (such as IUnknown.QueryInterface) 
			///           that was rejected with SERVERCALL_RETRYLATER. </remarks> 
			int IOleMessageFilter.RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType)
			{
				// Thread-call was rejected, so try again.
				if (2 == dwRejectType)
				{
					// By the COM convention, a value from 0 to 99 asks for an immediate retry and
					// -1 cancels. So a call rejected with "retry later" is retried at once, every
					// time it is rejected.
					return 99;
				}

				// No retry. The call has been canceled.
				return -1;
			}

			/// <summary> Called when a sent call is waiting for a COM reply. </summary> 
			/// <remarks> This function enables a COM component to provide the user a message about which call 
			///           was rejected, why and what can be done about it. </remarks> 
			int IOleMessageFilter.MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType)
			{
				// Return the flag PENDINGMSG_WAITDEFPROCESS.
				return 2;
			}

			//
			// Internal interface definitions.
			//

			/// <summary> Registers a message filter with OLE.  </summary> 
			/// <remarks> A thread can register only one filter at a time. </remarks> 
			[DllImport("Ole32.dll")]
			[PreserveSig]
			private static extern int CoRegisterMessageFilter(IOleMessageFilter newFilter, out IOleMessageFilter oldFilter);
		}
}
