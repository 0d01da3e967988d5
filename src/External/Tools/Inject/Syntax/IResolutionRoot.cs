/*
 * Resolves an object from its type and a string key.
 */
using System;
namespace LansaVan.Core.External.Tools.Inject.Syntax
{
    internal interface IResolutionRoot
    {
        object Resolve(Type type, string key);
    }
}
