using System;

namespace Infragistics
{
    public class MicrosoftGetFilesRequest : MicrosoftRequestBase
    {
        /// <summary>
        /// Created once and kept across pages, so every page fetched by this instance appends to
        /// the same list.
        /// </summary>
        private CPList _files;

        public String Path
        {
            set; get;
        }
        public Boolean FoldersOnly
        {
            get;
            set;
        }

        // These parameters apply to a paging request
        // The full next link from the previous response
        public String NextLink
        {
            get;
            set;
        }


        // Sort by parameter, when using the paging request
        public CloudFileSortBy SortBy
        {
            get;
            set;
        }
        private String OrderByParameter
        {
            get
            {
                if (CloudFileSortBy.NameAsc == SortBy)
                {
                    // Already URL-encoded, because it is appended raw to the action.
                    return "?$orderby=name%20asc";
                }
                else if (CloudFileSortBy.NameDesc == SortBy)
                {
                    return "?$orderby=name%20desc";
                }
                // No sort adds nothing. A non-empty value also stops automatic paging in Success.
                return "";
            }
        }

        private bool IsPagingEnabled
        {
            get;
            set;
        }

        public MicrosoftGetFilesRequest(string contextId, Boolean isPagingEnabled, TokenState token, RequestSuccessBlock success, RequestErrorBlock error)
           : base(contextId, "OneDriveGetFiles", token, success, error)
        {
            IsPagingEnabled = isPagingEnabled;
        }

        public override SessionHTTPMethod ResolveHTTPMethod()
        {
            return SessionHTTPMethod.GET;
        }

        public override String ResolveBaseURL()
        {
            // On a follow-up page the full nextLink is the base URL, which is why ResolveAction
            // returns null then.
            if (IsPagingEnabled && !CPStringUtility.IsNullOrEmpty(NextLink))
            {
                return NextLink;
            }
            return base.ResolveBaseURL();
        }

        public override string ResolveAction()
        {
            if (!IsPagingEnabled)
            {
                // If path is null/empty root, otherwise the ID
                if (Path == null || Path.Length == 0)
                {
                    // Non-paged mode asks for up to 1000 children in one response and never
                    // follows further pages.
                    return "drive/root/children?$top=1000";
                }
                else
                {
                    // Path is treated as an item ID and inserted unescaped.
                    return "drive/items/" + Path + "/children?$top=1000";
                }
            }
            else
            {
                if (CPStringUtility.IsNullOrEmpty(NextLink))
                {
                    // No next link, this is just a normal request then
                    if (Path == null || Path.Length == 0)
                    {
                        return "drive/root/children" + OrderByParameter;
                    }
                    else
                    {
                        return "drive/items/" + Path + "/children" + OrderByParameter;
                    }
                }
                else
                {
                    // The next link is used, so no need for a further action
                    return null;
                }
            }


        }

        public override object ProcessJSONResponse(CPJSONObject response)
        {
            if (_files == null)
            {
                _files = new CPList();
            }
            CPList results = response.ResolveListForKey("value");
            int size = results.Count;
            // An empty page triggers the permission check; on failure Error is reported and null
            // returned instead of an empty list.
            if (size == 0)
            {
                CloudError needsPermission = CheckFileReadAccess();
                if (needsPermission != null)
                {
                    Error(needsPermission);
                    return null;
                }
            }
            for (int i = 0; i < size; i++)
            {
                CPJSONObject fileJsonObject = CPJSONObject.CreateFromJSONObject(results[i]);
                CPJSONObject childFolderJson = fileJsonObject.ResolveJSONForKey("folder");
                if (childFolderJson != null)
                {
                    // For folders, size is overwritten with the child count so folders show a
                    // count.
                    long childCount = childFolderJson.ResolveLongForKey("childCount");
                    fileJsonObject.SetValueForKey("size", childCount);
                }
                MicrosoftFile file = new MicrosoftFile(fileJsonObject, OwnerUserId, this.TokenState.AdditionalIdentifier);
                // Same as !FoldersOnly || file.IsFolder.
                if (FoldersOnly && file.IsFolder || !FoldersOnly)
                {
                    // Only add if desired parameters are met
                    _files.Add(file);
                }
            }

            // If a paging request, get and set the next link as well as the next token.
            if (IsPagingEnabled)
            {
                // Null when no pages remain; NextToken mirrors it so Success can decide whether to
                // continue.
                NextLink = response.ResolveStringForKey("@odata.nextLink");
                NextToken = NextLink;
            }

            return _files;
        }

        public override void Success(object obj)
        {
            // Only unsorted paging fetches the next page automatically. With a sort order,
            // base.Success receives the current list while NextToken stays set for the caller.
            if (IsPagingEnabled && CPStringUtility.IsNullOrEmpty(OrderByParameter) && !CPStringUtility.IsNullOrEmpty(NextToken))
            {
                // There are more files to obtain, so start a new request. Note that this only continues to call requests if there is more data, so it will never be "no files" and "no more data"
                Execute();
            }
            else
            {
                // Reports the accumulated list from all pages, not just the last response.
                base.Success(_files);
            }
        }
    }
}
