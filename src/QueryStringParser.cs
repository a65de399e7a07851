namespace Nordetra.ServiceModel.Query
{
    /// <summary>
    /// The query text that a client sent with its Query.
    /// </summary>
    public class QueryStringParser
    {
        public QueryStringParser(string query)
        {
            QueryString = query;
        }

        public string QueryString { get; private set; }
    }
}
