/*
 * Abstract request payload: subclasses supply the body through Content, headers through
 * GetHeaders, and a JSON form that PlatformHttpRequest writes to its debug trace.
 */
using System.Collections.Generic;
using LansaVan.Core.Internal.Backends.Content;

namespace LansaVan.Core.Internal.Networks
{
    internal abstract class BaseRequestContent
    {
        #region Properties

        public string ContentUuid { get; set; }

        public abstract IContentData Content { get; }

        public abstract string PrettyJson { get; }

        #endregion

        public abstract List<RequestHeader> GetHeaders();
    }
}
