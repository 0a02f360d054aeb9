/*
 * Issues a SOQL query against a Salesforce instance, or follows the next-records link of an
 * earlier page. The query text is concatenated from caller-supplied clause fragments, URL-encoded
 * and placed in the q parameter. The JSON reply is returned whole, including any next-records link
 * that the caller can pass back for the following page.
 */
using System;

namespace Infragistics
{
    public class SalesForceQueryRequest : SalesForceRequestBase
    {
        protected string _entity;
        protected string _fields;
        protected string _nextRecordsUrl;
        protected string _whereStatement;
        protected string _groupByStatement;

        public SalesForceQueryRequest(string key, 
                                            TokenState token, 
                                            string baseUrl, 
                                            string selectFields, 
                                            string entity, 
                                            string whereStatement, 
                                            string groupByStatement,
                                            string nextRecordsUrl, 
                                            RequestSuccessBlock success, 
                                            RequestErrorBlock error
        )
        : base(key, token, success, error)
        {
            _baseURL = baseUrl;
            _entity = entity;
            _fields = selectFields;
            _nextRecordsUrl = nextRecordsUrl;
            _whereStatement = whereStatement;
            _groupByStatement = groupByStatement;
        }

        public override string ResolveAction()
        {
            if (_nextRecordsUrl == null || _nextRecordsUrl.Length == 0)
            {
                // Fields "Id,Name", entity "Account", where "WHERE Amount > 0" and no group-by
                // give "SELECT Id,Name FROM Account WHERE Amount > 0". A null where clause
                // concatenates as empty and leaves a trailing space.
                string queryString = "SELECT " + _fields + " FROM " + _entity + " " + _whereStatement;

                if (_groupByStatement != null)
                {
                    queryString = queryString + " " + _groupByStatement;
                }

                string encodedAndUnescaped = NativeStringUtility.EncodeURIQueryParam(queryString); 
                
                // This is a workaround for a bug in the encoding algorithms that are not encoding the plus char
                encodedAndUnescaped = encodedAndUnescaped.Replace("+", "%2B");
              
              return "/query/?q=" + encodedAndUnescaped;
            }
            else
            {
                // The next-records link already includes the version path that ResolveBaseURL
                // appends, so it is stripped here: "/services/data/v48.0/query/abc" becomes
                // "/query/abc".
                return _nextRecordsUrl.Replace(ResolveAPIVersionPath(), "");
            }
        }

        public override object ProcessJSONResponse(CPJSONObject response)
        {
            return response;
        }
    }
}
