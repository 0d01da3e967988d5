/*
 * Marker base of the fluent API. Its EditorBrowsable attributes hide the interface and its GetType
 * redeclaration from editor completion lists.
 */
using System;
using System.ComponentModel;

namespace LansaVan.Core.External.Tools.Inject.Syntax
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal interface IFluentSyntax
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        new Type GetType();
    }
}
