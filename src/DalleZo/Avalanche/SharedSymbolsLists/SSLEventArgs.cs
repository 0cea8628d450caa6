#region using

using System;

#endregion using

namespace DalleZo.Avalanche.SharedSymbolsLists
{

    // define a class for covering our arguments
    /// <summary>
    /// Event arguments for shared list events.
    /// </summary>
    public class SSLEventArgs : EventArgs
    {

        #region Methods

        /// <summary>
        /// Create new shared list event arguments.
        /// </summary>
        /// <param name="status">The status code.</param>
        /// <param name="description">The description of <paramref name="status"/>status code.</param>
        /// <param name="listId">The shared list id that received the <paramref name="status"/> status code.</param>
        public SSLEventArgs(StatusCode status, StatusDescription description, string listId)
        {
            // Values are stored as given with no null checks, so a null description or list id
            // reaches handlers unchanged.
            myStatus = status;
            myStatusDescription = description;
            myListId = listId;
        }

        #endregion Methods

        #region Accessors

        /// <summary>
        /// The status code.
        /// </summary>
        public StatusCode StatusCode { get { return myStatus; } }

        /// <summary>
        /// The status description.
        /// </summary>
        public StatusDescription StatusDescription { get { return myStatusDescription; } }

        /// <summary>
        /// The list id related to the status event.
        /// </summary>
        public string ListId { get { return myListId; } }

        #endregion Accessors

        /// <summary>
        /// The status code of the event.
        /// </summary>
        private StatusCode myStatus;

        /// <summary>
        /// The status description of the event.
        /// </summary>
        private StatusDescription myStatusDescription;

        /// <summary>
        /// The related listid of the event.
        /// </summary>
        private string myListId;
    }
}
