/*
 * A fluent builder: each setter returns an IRequestBuilder so calls can chain, and Build ends the
 * chain with a request that can be sent.
 */
namespace LansaVan.Core.Internal.Networks
{
    internal interface IRequestBuilder
    {
        IRequestBuilder AppendPathSegment(string segment);
        IRequestBuilder SetQueryParameter(string key, object value);
        IRequestBuilder SetContent(BaseRequestContent content);
        IRequest Build();
    }
}
