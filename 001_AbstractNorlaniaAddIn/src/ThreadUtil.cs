/*
 * Queues callbacks to run later through the calling thread's synchronization context.
 */
using System.Threading;
using System.Windows.Forms;

namespace AbstractNorlaniaAddIn
{
    /// <summary>
    /// Utility functions for thread handling
    /// </summary>
    public static class ThreadUtil
    {
        public static void InvokeLater(SendOrPostCallback callback)
        {
            if (SynchronizationContext.Current == null)
            {
                // A thread without a context gets a Windows Forms context first, so Post has
                // somewhere to queue the callback.
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            }
            SynchronizationContext.Current.Post(callback, null);
        }

    }
}
