/*
 * Runs the DocGenerator program as a separate dotnet process against C# source written into a
 * fresh temporary directory, then checks the Markdown files it leaves there. Each test hands
 * source text to Run, and Run fails the test if the process exits with a nonzero code. The tests
 * then read Class/Method.md paths under that directory and assert on exact text fragments,
 * including the program's Chinese section headings.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DocGenerator.Tests
{
    public class ProgramTests
    {
        // Starts the built DocGenerator.dll as a user does, in a fresh working directory, and
        // returns that directory and what the program printed.
        static (string Dir, string Output) Run(string? source)
        {
            // The GUID in "N" format has no hyphens and makes each run's directory unique, so
            // output files from different tests don't mix.
            string dir = Path.Combine(Path.GetTempPath(), "docgen-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Generated files are read from dir afterwards, so the process must run with it as its
            // working directory. Standard output is redirected so the usage text can be checked.
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true };
            // The DLL is looked up beside the test assembly, so the program must be built into the
            // test output folder.
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "DocGenerator.dll"));
            if (source != null)
            {
                File.WriteAllText(Path.Combine(dir, "Input.cs"), source);
                // This relative name resolves against WorkingDirectory to the file written just
                // above.
                start.ArgumentList.Add("Input.cs");
            }
            using Process process = Process.Start(start)!;
            // Reading all output before WaitForExit stops the child from blocking on a full pipe
            // while the parent waits.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // Even the usage case must exit with 0.
            Assert.Equal(0, process.ExitCode);
            return (dir, output);
        }

        [Fact]
        public void GenerateWritesAMarkdownFilePerPublicMethodOfEachClass()
        {
            var (dir, _) = Run(@"namespace Demo
{
    public class Calc
    {
        /// <summary>Adds two numbers.</summary>
        /// <param name=""a"">first</param>
        /// <param name=""b"">second</param>
        /// <returns>the sum</returns>
        public int Add(int a, int b)
        {
            return a + b;
        }
    }

    public class Greeter
    {
        /// <summary>Greets someone.</summary>
        /// <param name=""name"">who to greet</param>
        /// <returns>the greeting</returns>
        public string Greet(string name) { return name; }
    }
}");
            string add = File.ReadAllText(Path.Combine(dir, "Calc", "Add.md"));
            Assert.StartsWith("# Add\n", add);
            Assert.Contains("## 定义\n\nAdds two numbers.\n", add);
            Assert.Contains("```CSharp\npublic int Add(int a, int b)\n```", add);
            // Each parameter row has four cells: name, type, an empty cell and the param text.
            Assert.Contains("| a | int |  | first |\n| b | int |  | second |", add);
            Assert.Contains("## 返回\n\n类型: int\nthe sum\n", add);

            string greet = File.ReadAllText(Path.Combine(dir, "Greeter", "Greet.md"));
            Assert.Contains("| name | string |  | who to greet |", greet);
            Assert.Contains("类型: string\nthe greeting\n", greet);
        }

        [Fact]
        public void FileScopedNamespaceOverloadsAndAttributedMethodsAreAllDocumented()
        {
            // Both Add overloads share one file name, so the same Add.md must hold both code
            // blocks.
            var (dir, _) = Run(@"namespace Demo;

class Calc
{
    public int Add(int a) { return a; }

    [Obsolete]
    public double Add(double a) { return a; }
}");
            string add = File.ReadAllText(Path.Combine(dir, "Calc", "Add.md"));
            Assert.Contains("```CSharp\npublic int Add(int a) { return a; }\n```", add);
            // The block starts at "public", so the [Obsolete] line is kept out of it.
            Assert.Contains("```CSharp\npublic double Add(double a) { return a; }\n```", add);
        }

        [Fact]
        public void NoArgumentPrintsUsageAndWritesNothing()
        {
            var (dir, output) = Run(null);
            Assert.StartsWith("Usage: ", output);
            // TrimEnd drops the trailing newline before the placeholder is checked.
            Assert.EndsWith(" <xxx.cs>", output.TrimEnd());
            // An empty directory shows that neither Input.cs nor any output folder was created.
            Assert.Empty(Directory.GetFileSystemEntries(dir));
        }

        [Fact]
        public void OnlyPublicMethodsNotEndingInClickGetAFile()
        {
            var (dir, _) = Run(@"namespace Demo
{
    class Form
    {
        public void Save() { }
        public void OkClick() { }
        private void Hidden() { }
    }
}");
            // Exact array equality also rules out extra files. OkClick is skipped for its Click
            // suffix and Hidden for being private.
            Assert.Equal(new[] { "Save.md" }, Array.ConvertAll(Directory.GetFiles(Path.Combine(dir, "Form")), Path.GetFileName));
        }

        [Fact]
        public void ParameterTableFollowsTheParamTags()
        {
            var (dir, _) = Run(@"namespace Demo
{
    class Api
    {
        /// <summary>No parameters.</summary>
        public void Ping() { }

        /// <param name=""a"">old</param>
        /// <param name=""a"">new</param>
        public void Set(int a, string b) { }
    }
}");
            string ping = File.ReadAllText(Path.Combine(dir, "Api", "Ping.md"));
            // With no param tags, the parameter table is left out entirely.
            Assert.DoesNotContain("| 参数 |", ping);

            string set = File.ReadAllText(Path.Combine(dir, "Api", "Set.md"));
            // For the duplicate tag on a, the later "new" wins. b has no tag but still gets a row
            // with an empty description.
            Assert.Contains("| a | int |  | new |\n| b | string |  |  |\n", set);
        }

        [Fact]
        public void MalformedDocCommentStillGivesTheFileWithAnEmptySummary()
        {
            var (dir, _) = Run(@"namespace Demo
{
    class Api
    {
        /// <summary>Broken <b> tag</summary>
        public void Run() { }
    }
}");
            string run = File.ReadAllText(Path.Combine(dir, "Api", "Run.md"));
            // The unclosed <b> gives an empty summary, leaving four newlines between the heading
            // and the code block.
            Assert.Contains("## 定义\n\n\n\n```CSharp\npublic void Run() { }\n```", run);
        }
    }
}
