/*
 * Registers the JSON parser, the zstd compressor and the content builder as singletons. The
 * builder gets the kernel's compressor, so it shares that one ZstdCompressor with anything else
 * resolving ICompressor.
 */
using LansaVan.Core.External.Tools.Compression;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.External.Tools.Inject.Syntax;
using LansaVan.Core.Internal.Backends.Json;

namespace LansaVan.Core.Internal.Backends.Content
{
    internal sealed class ContentInjectModule : InjectModule
    {
        public override void Load()
        {
            Bind<IJsonParser>().To(kernel => new JsonParser())
                .InSingletonScope();

            Bind<ICompressor>().To(kernel => new ZstdCompressor())
                .InSingletonScope();

            Bind<IContentBuilder>().To(kernel => new ContentBuilder(kernel.Get<ICompressor>()))
                .InSingletonScope();
        }
    }
}
