using System;
using System.Linq.Expressions;
using Evvinor.Utility.Basic;
using Xunit;

namespace Evvinor.Tests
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
            var body = new ExpressionPredicateRewriter(y).Visit(predicate.Body);
            var rewritten = Expression.Lambda<Func<int, bool>>(body, y).Compile();
            Assert.True(rewritten(3));
            Assert.False(rewritten(2));
        }
    }
}
