/*
 * checks the external environment program by feeding it request lines on standard input and
 * searching its whole output for expected lines. Each test builds requests from the Assembly
 * prefix, a method signature and '|'-separated arguments, passes them to Run, and looks for
 * substrings such as 'return:', 'out N:', 'row:' or 'error:'. All requests given to one Run call
 * go to one process, so their outputs land in one string in order.
 */
using System;
using System.IO;
using Xunit;

namespace Tests
{
    // drives the CLR external environment as the native glue's stand-in does: request lines on
    // standard input, against the test database
    public class ClrEnvironmentTests
    {
        /// <summary>
        /// prefix every request line starts with; the method name, its parameter types in
        /// parentheses, an optional return type and then the arguments after '|' follow it.
        /// </summary>
        const string Assembly = @"12345678.\UserMethods.dll::UserMethods.Methods.";

        /// <summary>
        /// starts the program once for all requests, each ending in a newline, and fails the test
        /// unless it exits with 0; errors in single requests therefore show up as 'error:' lines in
        /// the returned output, as BadSignatureAndUnknownType expects.
        /// </summary>
        static string Run(params string[] requests)
        {
            string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../007_Sap/bin/Debug/net48/Sap.exe"));
            string output;
            Assert.Equal(0, ProgramRun.Run(exe, "eng demo dba sql", AppDomain.CurrentDomain.BaseDirectory, String.Join("\n", requests) + "\n", out output));
            return output;
        }

        [Fact]
        public void ArgumentsAndReturnValue()
        {
            Assert.Contains("return: 42", Run(Assembly + "Add(int, string)int|2|40"));
        }

        [Fact]
        public void LoadedAssemblyFileIsNotKeptOpen()
        {
            Assert.Contains("return: True", Run(Assembly + "CanOpenAlone(string)bool|UserMethods.dll"));
        }

        [Fact]
        public void OutAndRefArguments()
        {
            string output = Run(Assembly + "Swap(ref int, out string)|21");
            Assert.Contains("out 1: 42", output);
            Assert.Contains("out 2: was 21", output);
        }

        [Fact]
        public void ResultSetRows()
        {
            Assert.Contains("columns: n label\nrow: 1 row 1\nrow: 2 row 2\n", Run(Assembly + "Numbers(int, IDataReader[])|2"));
        }

        [Fact]
        public void BytesCrossAsHexadecimal()
        {
            // the second argument has no 0x prefix and lowercase digits, yet the result still
            // comes back prefixed and uppercase: 0a ff reversed gives 0xFF0A.
            string output = Run(Assembly + "Reverse(byte[])byte[]|0x010203", Assembly + "Reverse(byte[])byte[]|0aff");
            Assert.Contains("return: 0x030201\n", output);
            Assert.Contains("return: 0xFF0A\n", output);
        }

        [Fact]
        public void DateTimeKeepsItsFractionAndForm()
        {
            Assert.Contains("return: 2024-02-29 10:30:00.123\n", Run(Assembly + "AddDays(datetime, int)datetime|2024-02-28 10:30:00.123|1"));
        }

        [Fact]
        public void SqlThroughTheServerSideConnection()
        {
            string output = Run(Assembly + "CountNotes(string)int|a", Assembly + "CountNotes(string)int|b");
            Assert.Contains("return: 1\n", output);
            Assert.Contains("return: 2\n", output);
        }

        [Fact]
        public void ConsoleOutput()
        {
            Assert.Contains("hello you\n", Run(Assembly + "Hello(string)|you"));
        }

        [Fact]
        public void BadSignatureAndUnknownType()
        {
            string output = Run("bad", Assembly + "Add(int, foo)int|1|2");
            Assert.Contains("error: Invalid method signature: 'bad'", output);
            Assert.Contains("error: Invalid data type: 'foo'", output);
        }

        [Fact]
        public void ExceptionInTheUserMethod()
        {
            Assert.Contains("error: the user method failed", Run(Assembly + "Fail()int"));
        }
    }
}
