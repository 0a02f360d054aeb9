/*
 * Builds a Marketing Cloud SOAP Retrieve call by hand and defines the small string builder it
 * uses. The request posts to the SOAP endpoint resolved by the base class, with a SOAPAction
 * header of "Retrieve". Its body is an envelope whose header carries the current access token and
 * whose body asks either for the next page of an earlier retrieve or for the named object type,
 * its properties and optional filters. The builder only appends strings, so each OpenNode needs a
 * matching CloseNode in reverse order, and content goes in verbatim.
 */
using System.Linq;
using System.Text;

namespace Infragistics
{
    public class SalesForceMarketingCloudRetrieveRequest : SalesForceMarketingCloudSoapRequestBase
    {
        /// <summary>
        /// Optional; when set, it is emitted as a ClientIDs element holding one ID.
        /// </summary>
        private string _accountId;
        /// <summary>
        /// When non-null, the body carries only a ContinueRequest element, and the type, property
        /// and filter fields are ignored.
        /// </summary>
        private string _continueRequestId;

        private string _objectType;
        private CPList _objectProperties;
        /// <summary>
        /// A prebuilt XML fragment, inserted verbatim after the properties.
        /// </summary>
        private string _xmlFilters;

        public SalesForceMarketingCloudRetrieveRequest(
                string accountId,
                string continueRequestId,
                string objectType,
                CPList objectProperties,
                string xmlFilters,
                GenericOAuthProvider oauthProvider,
                TokenState token,
                RequestSuccessBlock success,
                RequestErrorBlock error)
            : base("SalesForceMarketingCloudRetrieveRequest", oauthProvider, token, success, error)
            {
                _accountId = accountId;
                _continueRequestId = continueRequestId;
                _objectType = objectType;
                _objectProperties = objectProperties;
                _xmlFilters = xmlFilters;
            }

        public override string ResolveAction()
        {
            // No action path: the post goes straight to the endpoint the SOAP base class resolves.
            return null;
        }

        public override SessionHTTPMethod ResolveHTTPMethod()
        {
            return SessionHTTPMethod.POST;
        }

        public override CPDictionary ResolveAdditionalHeaderFields()
        {
            // Starts from the base headers when there are any, so the SOAPAction entry is added to
            // them rather than replacing them.
            CPDictionary fields = base.ResolveAdditionalHeaderFields();
            if (fields == null)
                fields = new CPDictionary();

            fields["SOAPAction"] = "Retrieve";
            return fields;
        }

        public override string ResolvePostContent()
        {
            // The access token is read from the request's current TokenState each time the body is
            // built.
            SalesForceMarketingCloudXmlBuilder builder = new SalesForceMarketingCloudXmlBuilder()
                .OpenNode("soapenv:Envelope", "xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"")
                .OpenNode("soapenv:Header")
                .OpenNode("fueloauth", "xmlns=\"http://exacttarget.com\"")
                .AddContent(TokenState.Token.ResolveStringForKey("access_token"))
                .CloseNode("fueloauth")
                .CloseNode("soapenv:Header");


            builder.OpenNode("soapenv:Body")
                .OpenNode("RetrieveRequestMsg", "xmlns=\"http://exacttarget.com/wsdl/partnerAPI\"");

            if (_accountId != null)
            {
                builder.OpenNode("ClientIDs")
                    .OpenNode("ID")
                    .AddContent(_accountId)
                    .CloseNode("ID")
                    .CloseNode("ClientIDs");
            }

            builder.OpenNode("RetrieveRequest");
            if (_continueRequestId != null)
            {
                builder.OpenNode("ContinueRequest")
                    .AddContent(_continueRequestId)
                    .CloseNode("ContinueRequest");
            }
            else
            {
                SalesForceMarketingCloudXmlBuilder propertiesBuilder = new SalesForceMarketingCloudXmlBuilder();
                // This path needs a non-null property list. Names ["Name","ID"] produce
                // "<Properties>Name</Properties><Properties>ID</Properties>", which is appended
                // right after ObjectType.
                for (int i = 0; i < _objectProperties.Count; i++)
                {
                    propertiesBuilder.OpenNode("Properties")
                        .AddContent((string)_objectProperties[i])
                        .CloseNode("Properties");
                }
            

                builder.OpenNode("ObjectType")
                    .AddContent(_objectType)
                    .CloseNode("ObjectType")
                    .AddContent(propertiesBuilder.GetString());

                if (_xmlFilters != null)
                {
                    builder.AddContent(_xmlFilters);
                }
            }

            // Closes in the reverse order of opening; any other order yields malformed XML.
            builder.CloseNode("RetrieveRequest")
                .CloseNode("RetrieveRequestMsg")
                .CloseNode("soapenv:Body")
                .CloseNode("soapenv:Envelope");

            return builder.GetString();
        }
    }

    public class SalesForceMarketingCloudXmlBuilder
    {
        private StringBuilder _xml;

        public SalesForceMarketingCloudXmlBuilder()
        {
            _xml = new StringBuilder();

        }

        public string GetString()
        {
            return NativeStringUtility.GetStringFromBuilder(_xml);
        }

        public SalesForceMarketingCloudXmlBuilder OpenNode(string name, string attributes)
        {
            _xml.Append("<");
            _xml.Append(name);

            // Attributes are written raw after a single space, so callers pass them already
            // quoted, as the envelope namespaces above do.
            if (attributes != null)
            {
                _xml.Append(" ");
                _xml.Append(attributes);
            }


            _xml.Append(">");
            return this;
        }

        public SalesForceMarketingCloudXmlBuilder OpenNode(string name)
        {
            return OpenNode(name, null);
        }

        public SalesForceMarketingCloudXmlBuilder CloseNode(string name)
        {
            _xml.Append("</");
            _xml.Append(name);
            _xml.Append(">");
            return this;
        }

        /// <summary>
        /// Appends the text without escaping.
        /// </summary>
        public SalesForceMarketingCloudXmlBuilder AddContent(string text)
        {
            _xml.Append(text);
            return this;
        }
    }
}
