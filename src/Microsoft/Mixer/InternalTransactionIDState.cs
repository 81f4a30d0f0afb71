namespace Microsoft.Mixer
{
    /// <summary>
    /// This struct allows us to track the previous, current, and next transactionIDs 
    /// </summary>
    internal struct InternalTransactionIDState
    {
        /// <summary>
        /// Same shifting window as the participant state: a new ID starts in nextTransactionID with
        /// current and previous null.
        /// </summary>
        internal string previousTransactionID;
        internal string transactionID;
        internal string nextTransactionID;

        public InternalTransactionIDState(string newTransactionID)
        {
            nextTransactionID = newTransactionID;
            transactionID = null;
            previousTransactionID = null;
        }
    }
}
