/*
 * These tests check IntelliSense support. ISQUERY is registered explicitly, the way the add-in
 * registers its params functions, and is then found through IntelliSenseProvider.FunctionMap.
 * FormulaParser.TryGetFormulaInfo finds the innermost open call in a typed prefix, with the index
 * of its current argument. SingleThreadSynchronizationContext must run work that was posted before
 * it was disposed.
 */
using System.Linq;
using System.Threading;
using Broadcast.IntelliSense;
using ExcelDna.Host;
using ExcelDna.Integration;
using Xunit;

namespace Broadcast.Tests
{
    public class IntelliSenseTests
    {
        /// <summary>
        /// ExplicitRegistration keeps this function out of automatic registration. It is registered
        /// only by the test's own calls, and it returns the number of params arguments it received.
        /// </summary>
        [ExcelFunction(Name = "IsQuery", Description = "Consulta", ExplicitRegistration = true)]
        public static object ISQUERY([ExcelArgument(Name = "Ativo", Description = "Nome do ativo")] object symbol,
                                     [ExcelArgument(Name = "Tipo", Description = "Tipo da consulta")] object[] search,
                                     [ExcelArgumentEx(Name = "Opcionais", Description = "Parâmetros", LongDescription = "Parâmetros opcionais")] params object[] arguments)
        {
            return arguments.Length;
        }

        [Fact]
        public void TypedFormulaFindsTheRegisteredFunctionAndItsArgument()
        {
            // As the add-in is loaded and AutoOpen registers its params functions.
            AddInHost.RegisterAddIn(typeof(IntelliSenseTests).Assembly);
            ExcelRegistration.RegisterFunctions(ParamsRegistration.ProcessParamsRegistrations(
                new[] { new ExcelFunctionRegistration(typeof(IntelliSenseTests).GetMethod("ISQUERY")) }));
            // The separator is a static setting, so each test sets it to ";" to match the formulas
            // it parses.
            FormulaParser.ListSeparator = ";";

            string name;
            int index;
            // Three separators follow the open "isquery(", so the current argument index is 3,
            // counting from 0. The name is found in lower case and upper-cased for the map lookup.
            Assert.True(FormulaParser.TryGetFormulaInfo("=SOMA(isquery(\"PETR4\";\"EVENTOS\";\"LINHAS=5\";", out name, out index));
            ExcelFunctionRegistration function;
            Assert.True(new IntelliSenseProvider().FunctionMap.TryGetValue(name.ToUpper(), out function));
            Assert.Equal(3, index);
            Assert.Equal(new[] { "Ativo", "Tipo", "Opcionais" }, function.ParameterRegistrations.Select(p => p.ArgumentAttribute.Name));
            // Registered with the params argument spread over optional ones.
            Assert.Equal(2.0, AddInHost.Run("ISQUERY", "PETR4", "EVENTOS", "LINHAS=5", "TITULO=S"));
        }

        /// <summary>
        /// In these cases, a separator inside a string with a doubled quote, inside braces, or
        /// inside a quoted sheet name is not counted. A closed inner call such as BCS(...) returns
        /// to SOMA. A bare "(" gives an empty name. Text without an open call, or without a leading
        /// "=", gives false, a null name and -1.
        /// </summary>
        [Theory]
        [InlineData("=BC(", "BC", 0)]
        [InlineData("=BCH(\"PETR4\";\"ULT;MAX\";", "BCH", 2)]
        [InlineData("=BC(\"a\"\";b\";", "BC", 1)]
        [InlineData("=SOMA(BCS(\"PETR4\";1);2;", "SOMA", 2)]
        [InlineData("=BC({1;2;3};'a;b'!A1;", "BC", 2)]
        [InlineData("=BC(1;(2;", "", 1)]
        [InlineData("=1+2", null, -1)]
        [InlineData("BC(1;", null, -1)]
        public void FormulaPrefixGivesInnermostOpenCallAndArgument(string prefix, string expectedName, int expectedIndex)
        {
            FormulaParser.ListSeparator = ";";
            string name;
            int index;
            Assert.Equal(expectedName != null, FormulaParser.TryGetFormulaInfo(prefix, out name, out index));
            Assert.Equal(expectedName, name);
            Assert.Equal(expectedIndex, index);
        }

        [Fact]
        public void WorkPostedBeforeDisposeStillRuns()
        {
            var context = new SingleThreadSynchronizationContext();
            bool ran = false;
            context.Post(state => ran = true, null);
            // The work is posted before Dispose and run afterwards on a new thread. The join waits
            // up to 5 seconds, so a loop that never exits fails the test instead of hanging it.
            context.Dispose();
            var thread = new Thread(context.RunOnCurrentThread);
            thread.Start();
            Assert.True(thread.Join(5000));
            Assert.True(ran);
        }
    }
}
