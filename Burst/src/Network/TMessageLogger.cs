using System.Collections.Generic;

namespace Burst.Network
{
    /// <summary>
    /// Keeps the latest network messages for display, oldest first; past the capacity the oldest
    /// message is dropped.
    /// </summary>
    public class TMessageLogger
    {
        #region Fields

        private List<string> mMessages = new List<string>();

        private int mMessageCapacity = 16;

        #endregion

        #region Methods

        public void SetMessageCapacity(int capacity)
        {
            mMessageCapacity = capacity;
            TrimMessages();
        }

        public void AddMessage(string message)
        {
            mMessages.Add(message);
            TrimMessages();
        }

        /// <summary>
        /// Index 0 is the oldest message; an index out of range gives null.
        /// </summary>
        public string GetMessage(int index)
        {
            return (index >= 0 && index < mMessages.Count) ? mMessages[index] : null;
        }

        public void ClearMessages()
        {
            mMessages.Clear();
        }

        private void TrimMessages()
        {
            if (mMessages.Count > mMessageCapacity)
            {
                mMessages.RemoveRange(0, mMessages.Count - mMessageCapacity);
            }
        }

        #endregion

        #region Properties

        public int MessageCapacity
        {
            get { return mMessageCapacity; }
        }

        public int MessageCount
        {
            get { return mMessages.Count; }
        }

        #endregion
    }
}
