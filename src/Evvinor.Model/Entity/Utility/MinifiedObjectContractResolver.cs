using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Evvinor.Model.Entity.Contract;
using Evvinor.Utility.Basic;

namespace Evvinor.Model.Entity.Utility
{
    /// <summary>
    /// Classe para minificar a resposta das requisições.
    /// </summary>
    /// <typeparam name="TObject">Tipo do objeto de origem.</typeparam>
    public sealed class MinifiedObjectContractResolver<TObject> : DefaultContractResolver where TObject : class, IObject
	{
		#region Private-Fields

		/// <summary>
		/// Only used while the constructor resolves the contract; it is null afterwards.
		/// </summary>
		private readonly SequentialNameGenerator _sequentialNameGenerator;

		#endregion Private-Fields

		#region Public-Constructors

		/// <summary>
		/// Construtor.
		/// </summary>
		public MinifiedObjectContractResolver() : base()
		{
			_sequentialNameGenerator = new();
			// Resolving here fills the resolver's contract cache with the minified names while the
			// generator exists.
			this.ResolveContract(typeof(TObject)); // Não é otimizado. Mas essa forma inicial do construtor não é crítica em performance.
			// Resolving another type later would reach CreateProperty with a null generator and
			// throw.
			_sequentialNameGenerator = null;
		}

		#endregion Public-Constructors

		#region Protected-Methods

		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			var retVal = base.CreateProperty(member, memberSerialization);

			// Only members declared on TObject or its base types get short names; nested types
			// keep their own names.
			if (member.DeclaringType.IsAssignableFrom(typeof(TObject)))
			{
				// Null values are omitted to shrink the payload further.
				retVal.NullValueHandling = NullValueHandling.Ignore;
				// Names depend on property order, so adding or reordering properties changes every
				// later short name.
				retVal.PropertyName = _sequentialNameGenerator.Next();
			}

			return retVal;
		}

		#endregion Protected-Methods
	}
}
