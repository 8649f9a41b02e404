namespace DalteRia.Wizard.Generator.Info
{
    /// <summary>
    /// Names of the tree defs, rowset and start node that transaction generation uses. Empty
    /// strings mean nothing is selected.
    /// </summary>
    public class InfoTransactionGeneration : InfoBase
    {
        public InfoTransactionGeneration()
        {
            TransactionRowsetTreeName = "";
            SBRowsetTreeName = "";
            RowsetName = "";
            StartingNodeName = "";
            // The selection buffer is on by default.
            UseSelectionBuffer = true;
        }
        protected InfoTransactionGeneration(InfoTransactionGeneration source)
            : base(source)
        {
            TransactionRowsetTreeName = source.TransactionRowsetTreeName;
            SBRowsetTreeName = source.SBRowsetTreeName;
            RowsetName = source.RowsetName;
            StartingNodeName = source.StartingNodeName;
            UseSelectionBuffer = source.UseSelectionBuffer;
        }
        public override object Clone()
        {
            return new InfoTransactionGeneration(this);
        }
        /// <summary>
        /// Name of the main rowset tree def group
        /// </summary>
        public string TransactionRowsetTreeName;

        /// <summary>
        /// Name of the selection buffer rowset tree def
        /// </summary>
        public string SBRowsetTreeName;

        /// <summary>
        /// Name of the general rowset to use for 
        /// transaction generation
        /// </summary>
        public string RowsetName;
        
        /// <summary>
        /// Name of the first node to generate in
        /// the transaction
        /// </summary>
        public string StartingNodeName;

        /// <summary>
        /// Use the selection buffer for this query
        /// </summary>
        public bool UseSelectionBuffer;
    }
}
