namespace Tiger.Common
{
    /// <summary>
    /// A currency that a Bank is asked about, named by its code (for example USD).
    /// </summary>
    public class Currency
    {
        public string Code;
    }
}
