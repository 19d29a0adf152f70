/*
 * Checks a PlayScriptProcess end to end. Source text is set on the process, GetError reports
 * compile problems as text (empty when there are none), and Evaluate returns the computed value.
 * The cases cover operator precedence and associativity, number promotion, vectors, exact error
 * texts, members read from attached objects, constant folding, recompiling after the code changes,
 * and literals that ignore the current culture.
 */
using System.Globalization;
using UnityEngine;
using Xunit;
using ZaldeLix.PlayScript.Parsing.Grammar;
using ZaldeLix.PlayScript.Process;
using ZaldeLix.Utility;

namespace UnityTests.Library
{
    /// <summary>
    /// Exposes its speed field to scripts as a read-only variable named Speed. Because it derives
    /// from ScriptableObject, the test must create it with ScriptableObject.CreateInstance.
    /// </summary>
    public class SpeedHolder : ScriptableObject
    {
        [InvokableVariable(VariableAccess.Read, "Speed")]
        public float speed = 2.5f;
    }

    public class PlayScriptProcessTests
    {
        static PlayScriptProcess Process(string code)
        {
            return new PlayScriptProcess { code = code };
        }

        /// <summary>
        /// Fails the test with the error text if compiling did not succeed, so a bad expression
        /// shows why rather than a wrong value.
        /// </summary>
        static object Eval(string code)
        {
            var process = Process(code);
            Assert.Equal(string.Empty, process.GetError());
            return process.Evaluate().Value;
        }

        /// <summary>
        /// The chained cases show left associativity: 17 % 5 % 3 is (17 % 5) % 3 = 2, where
        /// grouping from the right would give 1, and 16 / 4 / 2 is 2, not 8. A single slash yields
        /// a float (7 / 2 = 3.5), while // keeps integers (3), and an int plus a float becomes a
        /// float.
        /// </summary>
        [Theory]
        [InlineData("1 + 2 * 3", 7)]
        [InlineData("10 - 4 - 3", 3)]
        [InlineData("(10 - 4) * -2", -12)]
        [InlineData("7 // 2", 3)]
        [InlineData("17 % 5 % 3", 2)]
        [InlineData("7 / 2", 3.5f)]
        [InlineData("16 / 4 / 2", 2f)]
        [InlineData("1 + 2.5", 3.5f)]
        public void Arithmetic(string code, object expected)
        {
            Assert.Equal(expected, Eval(code));
        }

        /// <summary>
        /// Here ^ is bitwise XOR (6 ^ 3 = 5), &amp; binds tighter than | ((5 &amp; 3) | 8 = 9), and
        /// an int compares equal to the same value as a float.
        /// </summary>
        [Theory]
        [InlineData("1 < 2 && !false", true)]
        [InlineData("3 >= 4 || 2 == 2.0", true)]
        [InlineData("1 != 1", false)]
        [InlineData("6 ^ 3", 5)]
        [InlineData("5 & 3 | 8", 9)]
        [InlineData("1 > 2 ? 10 : 20", 20)]
        public void LogicComparisonAndTernary(string code, object expected)
        {
            Assert.Equal(expected, Eval(code));
        }

        /// <summary>
        /// Shifts bind looser than addition but tighter than comparison: 1 &lt;&lt; 2 + 1 is 1
        /// &lt;&lt; 3 = 8, and 1 &lt;&lt; 2 &lt; 5 is 4 &lt; 5. Chained shifts group from the left:
        /// 256 &gt;&gt; 2 = 64, then &gt;&gt; 1 = 32.
        /// </summary>
        [Theory]
        [InlineData("1 << 3", 8)]
        [InlineData("256 >> 2 >> 1", 32)]
        [InlineData("1 << 2 + 1", 8)]
        [InlineData("1 << 2 < 5", true)]
        public void ShiftOperators(string code, object expected)
        {
            Assert.Equal(expected, Eval(code));
        }

        [Fact]
        public void Vectors()
        {
            Assert.Equal(new Vector2(4, 6), Eval("Vector2(1, 2) + Vector2(3, 4)"));
            Assert.Equal(new Vector3(2, 4, 6), Eval("2 * Vector3(1, 2, 3)"));
            Assert.Equal(true, Eval("Vector4(1, 2, 3, 4) == Vector4(1, 2, 3, 4)"));
        }

        [Theory]
        [InlineData("1 2", "Expected end of stream. Got token-type: 'IntLiteral'")]
        [InlineData("(1 + 2", "Unexpected end of stream. Expected token-type 'CloseParenthesis'")]
        [InlineData("Vector2(1, 2, 3)", "Expected token-type 'CloseParenthesis' got 'Comma'")]
        [InlineData("1 # 2", "Expected digit or identifier-start got #")]
        [InlineData("Foo(1)", "Environment does not contain identifier 'Foo'")]
        public void SyntaxAndNameErrorsGiveTheirText(string code, string error)
        {
            // Each message must match exactly, so rewording a lexer or parser message breaks these
            // cases.
            Assert.Equal(error, Process(code).GetError());
        }

        [Theory]
        [InlineData("Approximately(1, 1) + 1", "left operand")]
        [InlineData("Approximately(1, 1) ? 1 : Vector2(1, 2)", "else-expression")]
        [InlineData("1 == Vector2(1, 2)", "right operand")]
        [InlineData("1.5 << 1", "left operand")]
        public void TypeErrorsAreReported(string code, string context)
        {
            // AddCommon supplies Approximately. The checker names the slot at fault: an operand of
            // +, == or << (a float cannot be shifted), or the ternary's else branch when its type
            // differs from the then branch.
            var process = Process(code);
            process.Environment.AddCommon();
            Assert.StartsWith("Invalid type for " + context, process.GetError());
        }

        [Fact]
        public void CallsIntoItsEnvironment()
        {
            // The expected 15 is 2.5 * 2 = 5, plus 3, plus Max(1, 4) = 4, plus (0 - 3).Abs = 3.
            // PrettyPrint shows the constant parts folded, (1 + 2) to 3 and (0 - 3) to -3, while
            // Speed, read from the attached object, stays a name.
            var process = Process("Speed * 2 + (1 + 2) + Max(1, 4) + (0 - 3).Abs");
            // The invokables and the common functions are attached before GetError, which compiles
            // against them.
            process.invokables = new Object[] { ScriptableObject.CreateInstance<SpeedHolder>() };
            process.Environment.AddCommon();

            Assert.Equal(string.Empty, process.GetError());
            Assert.Equal(15f, process.Evaluate().Value);
            Assert.Equal("Speed * 2 + 3 + Max(1, 4) + (-3).Abs", process.AST.PrettyPrint());
        }

        [Fact]
        public void RecompilesWhenCodeChangesAndFoldsConstants()
        {
            // Folding reduces 1 + 2 to a single literal node. Assigning new code is enough for the
            // next Evaluate to compile the new text.
            var process = Process("1 + 2");
            Assert.IsType<SimpleLiteral>(process.AST.RootNode);
            Assert.Equal(3, process.Evaluate().Value);
            process.code = "2 * 4";
            Assert.Equal(8, process.Evaluate().Value);
        }

        [Fact]
        public void FloatLiteralsIgnoreTheCurrentCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // German formatting uses a comma as the decimal mark, so a culture-aware parse
                // would misread 1.5. The finally block restores the culture for later tests.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(2.5f, Eval("1.5 + 1"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
