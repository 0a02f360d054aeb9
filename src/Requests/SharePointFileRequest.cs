/*
 * Performs SharePoint file operations through the REST API. The shared base posts with a
 * verbose-OData Accept header against the site path taken from the token, discards the reply body,
 * and escapes paths for embedding in quoted URL arguments. The copy and move subclasses differ
 * only in the action they build from FilePath and DestinationPath, and both properties must be set
 * before the action is resolved.
 */
namespace Infragistics
{
	public class SharePointFileRequest : SharePointRequestBase
	{
		public override SessionHTTPMethod ResolveHTTPMethod()
		{
			return SessionHTTPMethod.POST;
		}

		public SharePointFileRequest(string contextId, string key, TokenState token, RequestSuccessBlock success, RequestErrorBlock error)
		: base(contextId, key, token, success, error)
		{
			this.SitePath = token.Token.GetEndPoint();
		}

		public string FilePath { get; set; }

		public string DestinationPath { get; set; }


		public override CPDictionary ResolveAdditionalHeaderFields()
		{
			// A new dictionary is returned without consulting the base headers, so only this
			// Accept header is sent as an extra.
			CPDictionary headers = new CPDictionary();
			headers["Accept"] = "application/json;odata=verbose";
			return headers;
		}

		public override string ResolveAction()
		{
			return "";
		}

		public override object ProcessJSONResponse(CPJSONObject response)
		{
			return null;
		}

		public override void Error(CloudError message)
		{
			base.Error(message);
		}

		protected static string EscapePath(string path)
		{
			// Doubles single quotes for the quoted literals and encodes '#' so it is not read as a
			// URL fragment: "Q1's #2.xlsx" becomes "Q1''s %232.xlsx".
			return path.Replace("'", "''").Replace("#", "%23");
		}
	}

	public class SharePointCopyFileRequest : SharePointFileRequest
	{
		public bool OverWriteFile { get; set; }

		public SharePointCopyFileRequest(string contextId, TokenState token, RequestSuccessBlock success, RequestErrorBlock error)
		: base(contextId, "SharePointCopyFile", token, success, error)
		{
			// Copies fail rather than replace an existing target unless the caller sets this.
			this.OverWriteFile = false;
		}

		public override string ResolveAction()
		{
			return "/web/getfilebyserverrelativeurl('" + EscapePath(FilePath) + "')/copyTo(strnewurl='" + EscapePath(DestinationPath) + "',boverwrite=" + (OverWriteFile ? "true" : "false") + ")";
		}
	}

	public class SharePointMoveFileRequest : SharePointFileRequest
	{
		public SharePointMoveFileRequest(string contextId, TokenState token, RequestSuccessBlock success, RequestErrorBlock error)
		: base(contextId, "SharePointMoveFile", token, success, error)
		{
			this.SitePath = token.Token.GetEndPoint();
		}

		public override string ResolveAction()
		{
			return "/web/getfilebyserverrelativeurl('" + EscapePath(FilePath) + "')/MoveTo('" + EscapePath(DestinationPath) + "')";
		}
	}
}
