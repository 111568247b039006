/*
 * Tests small shared helpers: boolean-to-Portuguese text, an expression visitor that rebinds a
 * lambda parameter, image resizing that keeps proportions and re-encodes, and lookup of embedded
 * exception texts. Each test is independent and builds its own inputs; images are generated in
 * memory as PNG streams.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq.Expressions;
using Evvinor.Globalization;
using Evvinor.Utility.Basic;
using Evvinor.Utility.Drawing.Basic;
using Xunit;

namespace Evvinor.Tests.Libs
{
    public class SystemTests
    {
        [Fact]
        public void ToSimNao_DaSimOuNao()
        {
            Assert.Equal("Sim", true.ToSimNao());
            Assert.Equal("Não", false.ToSimNao());
        }

        [Fact]
        public void ExpressionPredicateRewriter_TrocaOParametro()
        {
            Expression<Func<int, bool>> predicate = x => x > 2;
            var y = Expression.Parameter(typeof(int), "y");
            // The visitor swaps the parameter x for y inside the body. If the body still referred
            // to x, compiling a lambda declared over y would fail because x is undefined.
            var body = new ExpressionPredicateRewriter(y).Visit(predicate.Body);
            var rewritten = Expression.Lambda<Func<int, bool>>(body, y).Compile();
            Assert.True(rewritten(3));
            Assert.False(rewritten(2));
        }

        /// <summary>
        /// After Save the stream sits at the end of the written PNG and is not rewound here.
        /// EnsureSize must therefore read from the start on its own, and the test expects it to
        /// leave Position at 0.
        /// </summary>
        private static MemoryStream Png(int width, int height)
        {
            var stream = new MemoryStream();
            using (var bitmap = new Bitmap(width, height))
            {
                bitmap.Save(stream, ImageFormat.Png);
            }
            return stream;
        }

        /// <summary>
        /// Traces: 1000x600 into 500x500 scales by 0.5 to 500x300; 600x1000 scales by 0.5 to
        /// 300x500; 200x100 already fits and is not enlarged.
        /// </summary>
        [Theory]
        [InlineData(1000, 600, 500, 500, 500, 300)] // mais larga: a largura manda
        [InlineData(600, 1000, 500, 500, 300, 500)] // mais alta: a altura manda
        [InlineData(200, 100, 500, 500, 200, 100)]  // cabe: mantém o tamanho
        public void EnsureSize_MantemAProporcaoERecodifica(int width, int height, int maxWidth, int maxHeight, int expectedWidth, int expectedHeight)
        {
            using (var original = Png(width, height))
            using (var result = ImageHelper.EnsureSize(original, maxWidth, maxHeight, ImageFormat.Jpeg))
            using (var image = Image.FromStream(result))
            {
                Assert.Equal(new Size(expectedWidth, expectedHeight), image.Size);
                // Formats are compared by Guid because a decoded image's RawFormat is a different
                // ImageFormat instance from ImageFormat.Jpeg.
                Assert.Equal(ImageFormat.Jpeg.Guid, image.RawFormat.Guid);
                Assert.Equal(0, original.Position);
            }
        }

        [Fact]
        public void ResourceDescriptor_LeOsTextosDeExcecaoEmbutidos()
        {
            // Every listed key must resolve to non-blank text in the embedded exception resources.
            foreach (var key in new[] { "AuthenticationStore_Excecao001", "AuthenticationStore_Excecao002", "BasicAuthenticator_Excecao001",
                "ForceQueryWithoutContractorConstrainScope_Excecao001", "PrivilegedEntityExclusionScope_Excecao001", "PrivilegedEntityInclusionScope_Excecao001",
                "PrivilegedEnvironmentAccessScope_Excecao001", "WebAuthenticator_Excecao001", "WebAuthenticator_Excecao002" })
            {
                Assert.False(string.IsNullOrWhiteSpace(InternalTranslationManager.Exception.Get(key)), key);
            }
            // GetString returns the resource text itself when the key exists.
            Assert.Equal("O identificador do produto não foi informado.", InternalTranslationManager.Exception.GetString("AuthenticationStore_Excecao001"));
            // Chave inexistente: o texto padrão, senão a própria chave.
            Assert.Null(InternalTranslationManager.Exception.Get("Inexistente"));
            Assert.Equal("padrão", InternalTranslationManager.Exception.GetString("Inexistente", "padrão"));
            Assert.Equal("Inexistente", InternalTranslationManager.Exception.GetString("Inexistente"));
        }
    }
}
