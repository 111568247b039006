/*
 * Tests the query helpers that sort, page and filter an in-memory IQueryable of Item, and the
 * resolver that shortens JSON property names. Items supplies four rows with out-of-order IDs, a
 * shared Size and a null Size, so ID tie-breaking, descending order and nulls all show in the
 * results. PlainResolver is handed to IntrincicFilterData so that filter keys resolve directly to
 * Item's property names.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Evvinor.Model.Entity.Contract;
using Evvinor.Model.Entity.Utility;
using Evvinor.Model.Filter;
using Evvinor.Model.Filter.Utility;
using Evvinor.Utility.Contract;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Xunit;

namespace Evvinor.Tests.Libs
{
    public class ModelTests
    {
        /// <summary>
        /// Test entity: ID comes from IEntity, and Hidden is NotMapped, so a sort on Hidden is
        /// expected to be skipped.
        /// </summary>
        public sealed class Item : IEntity
        {
            public long ID { get; set; }
            public string Name { get; set; }
            public int? Size { get; set; }
            [NotMapped]
            public string Hidden { get; set; }
        }

        /// <summary>
        /// O resolvedor que o chamador entrega: aqui, os nomes do contrato são os próprios nomes das propriedades.
        /// </summary>
        private sealed class PlainResolver : DefaultContractResolver, IObjectContractResolver
        {
            /// <summary>
            /// Resolves the JSON contract for Item and uses Newtonsoft's closest-match lookup,
            /// which tries an exact name first and then a case-insensitive one; unknown names give
            /// null.
            /// </summary>
            public JsonProperty GetProperty(string name) => ((JsonObjectContract)ResolveContract(typeof(Item))).Properties.GetClosestMatchProperty(name);
            /// <summary>
            /// The original and minified names are identical, so values keyed by plain property
            /// names pass through unchanged in both directions.
            /// </summary>
            public string GetOriginalPropertyName(string minifiedName) => minifiedName;
            public string GetMinifiedPropertyName(string originalName) => originalName;
            public Dictionary<string, string> GetReferencedPropertiesDescription() => new Dictionary<string, string>();
        }

        /// <summary>
        /// IDs are out of order so the default ID sort is visible, two rows share Size 2 to force a
        /// tie, and one Size is null.
        /// </summary>
        private static IQueryable<Item> Items() => new[]
        {
            new Item { ID = 3, Name = "beta", Size = 2 },
            new Item { ID = 1, Name = "alfa", Size = 2 },
            new Item { ID = 2, Name = "alfabeto", Size = 1 },
            new Item { ID = 4, Name = "gama", Size = null },
        }.AsQueryable();

        [Fact]
        public void OrderAndRange_OrdenaDesempataPorIdEPagina()
        {
            // Of the three sort entries, Hidden is NotMapped and Inexistente matches no property,
            // so only Size decides the order.
            var filter = new BasicFilter
            {
                Sort = new List<SortDefinition>
                {
                    new SortDefinition { Property = "Hidden", Direction = SortDirection.Ascending }, // NotMapped: ignorada
                    new SortDefinition { Property = "Inexistente", Direction = SortDirection.Ascending },
                    new SortDefinition { Property = "Size", Direction = SortDirection.Descending },
                },
                RangeStart = 1,
                RangeEnd = 2,
            };
            // Sorted rows are IDs 1,3,2,4, with the Size tie broken by ascending ID. RangeStart
            // skips one row and RangeEnd then acts as a count, leaving 3 and 2.
            var result = Items().OrderAndRange(filter);
            // Size desc: 2 (ID 1, 3), 1 (ID 2), null (ID 4); pula 1, pega 2.
            Assert.Equal(new long[] { 3, 2 }, result.Select(i => i.ID));
            // The ID tie-breaker is appended to the caller's own Sort list, so the filter object
            // is changed by the call.
            Assert.Equal("ID", filter.Sort.Last().Property);
        }

        [Fact]
        public void OrderAndRange_SemOrdenacaoUsaIdESemLimiteDevolveTudo()
        {
            // An empty filter still sorts by ascending ID, and with no range set every row is
            // returned.
            Assert.Equal(new long[] { 1, 2, 3, 4 }, Items().OrderAndRange(new BasicFilter()).Select(i => i.ID));
        }

        [Fact]
        public void IntrincicFilterData_FiltraOrdenaEPagina()
        {
            // Name is matched by containment, so "alfa" hits both "alfa" and "alfabeto". Size
            // arrives as text and is compared as 2, and the unknown key is dropped rather than
            // causing a failure.
            var values = new Dictionary<string, object> { { "Name", "alfa" }, { "Size", "2" }, { "Desconhecida", 1 } };
            var data = new IntrincicFilterData<Item, BasicFilter>(new Item(), new BasicFilter { RangeEnd = 10 }, values, new PlainResolver());
            // Name contém "alfa" e Size == 2.
            Assert.Equal(new long[] { 1 }, data.FilterAndSortAndRange(Items()).Select(i => i.ID));

            // With RangeEnd 1 and no RangeStart, only the first row of the descending Name order
            // is kept.
            var onlyName = new IntrincicFilterData<Item, BasicFilter>(new Item(), new BasicFilter
            {
                Sort = new List<SortDefinition> { new SortDefinition { Property = "Name", Direction = SortDirection.Descending } },
                RangeEnd = 1,
            }, new Dictionary<string, object> { { "Name", "alfa" }, { "Size", "" } }, new PlainResolver());
            // Size vazio não vira cláusula; "alfabeto" vem antes de "alfa" na ordem decrescente.
            Assert.Equal(new long[] { 2 }, onlyName.FilterAndSortAndRange(Items()).Select(i => i.ID));

            // Null filter and null values are accepted: nothing is filtered and all four rows come
            // back in a collection that exposes Count.
            var noFilter = new IntrincicFilterData<Item, BasicFilter>(new Item(), null, null, new PlainResolver());
            Assert.Equal(4, noFilter.FilterAndSortAndRange(Items()).Count);
        }

        [Fact]
        public void MinifiedObjectContractResolver_EncurtaOsNomesEOmiteNulos()
        {
            // The expected text shows ID and Name under their short names, while the null Size and
            // null Hidden are absent.
            var json = JsonConvert.SerializeObject(new Item { ID = 7, Name = "x" },
                new JsonSerializerSettings { ContractResolver = new MinifiedObjectContractResolver<Item>() });
            Assert.Equal("{\"a\":7,\"b\":\"x\"}", json);
        }
    }
}
