namespace TormeLia.Scripting
{
    /// <summary>
    /// The command picker of the script editor: the operator tree window over the list of the
    /// program's own script commands, with its own filter history.
    /// </summary>
    public class AaoCmdTree : RpnOpsTree
    {
        public AaoCmdTree() : base(AaoCmdList.Instance.groupedEvents, FILTER_SOURCE.AAOCMDTREE)
        {
            this.Title = "AAO Commands";
        }
    }
}
