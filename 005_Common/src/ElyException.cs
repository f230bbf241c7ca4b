using System;

namespace Elysium.ComponentLib
{
    #region Exception
    public class ElyException : Exception
    {
        public enum Types
        {
            /// <summary>
            /// Type of exception that is thrown when an internal error has occured in
            /// the invokation of the library.
            /// </summary>
            Internal,

            /// <summary>
            /// Type of exception that is thrown when a property specified is not found in
            /// metadata returned by the library.
            /// </summary>
            PropertyNotFound,

            /// <summary>
            /// Not in use
            /// </summary>
            NotImplemented
        };

        /// <summary>
        /// The base message is left at its default; use the two-argument constructor to supply one.
        /// </summary>
        public ElyException(Types type)
        {
            this.Type = type;
        }

        public ElyException(Types type, string message)
            : base(message)
        {
            this.Type = type;
        }

        /// <summary>
        /// This wraps another exception with an empty message and always marks it Internal.
        /// </summary>
        public ElyException(Exception innerException)
            : base("", innerException)
        {
            this.Type = Types.Internal;
        }

        /// <summary>
        /// The setter is public, so a catcher can change the type after construction.
        /// </summary>
        public Types Type { get; set; }
    }
    #endregion Exception
}
