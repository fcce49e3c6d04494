/*
 * Holds the current web context. When it is replaced, it is saved as the registry default and
 * Changed subscribers are notified.
 */
namespace AbstractNorlaniaAddIn
{
    public class WebContextProvider
    {
        private WebContext webContext;
        /// <summary>
        /// Set once from the stored default when the type is first used.
        /// </summary>
        public static readonly WebContextProvider DEFAULT = new WebContextProvider(RegistryUtil.DefaultWebContext);

        public WebContextProvider(WebContext webContext)
        {
            this.webContext = webContext;
        }

        public event WebContextChanged Changed;

        public WebContext WebContext
        {
            set
            {
                webContext = value;
                // Every provider writes here, not only DEFAULT. The constructor neither writes nor
                // raises Changed, and the event fires even when the value is unchanged.
                RegistryUtil.DefaultWebContext = webContext;
                SafeAction.Run(() =>
                {
                    if (Changed != null)
                    {
                        Changed(webContext);
                    }
                }, null);
            }
            get { return webContext; }
        }
    }
}
