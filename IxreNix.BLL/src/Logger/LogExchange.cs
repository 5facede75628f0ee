namespace IxreNix.BLL.Logger
{
    /// <summary>
    /// Process-wide logger for exchange activity, created once and shared.
    /// </summary>
    public class LogExchange : LogUtil
    {
        /// <summary>
        /// Reference to the single instance
        /// </summary>
        private static LogExchange _instance;        

        /// <summary>
        /// Default constructor
        /// </summary>
        private LogExchange() : base(null, null)
        {
            FileIsOpen = false;
            WithoutMessage = false;
        }

        /// <summary>
        /// Returns the single instance, creating it on first use
        /// </summary>
        public static LogExchange Instance
        {

            get
            {
                if (_instance == null)
                {
                    // Double-checked locking: the outer check skips the lock after creation, the
                    // inner one stops two threads that both saw null from each creating an
                    // instance.
                    lock (lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new LogExchange();
                        }
                    }
                }
                return _instance;
            }
        }


        /// <summary>
        /// For the thread safe creation of the singletone instance
        /// </summary>
        private static readonly object lockObj = new object();

    }
}
