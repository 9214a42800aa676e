/*
 * Generates Markdown pages for the public methods of classes in one C# source file. Main passes
 * the path to ParseFile, which parses it with Roslyn and hands each class to ParseClass.
 * ParseClass makes a folder named after the class, turns each method's leading doc comment into a
 * CommentBlock through ParseComment, and writes a page with definition, parameter and return
 * sections. The static writtenFiles set persists across all ParseClass calls, so the first method
 * of a given name creates or truncates its page and later overloads append to it.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace DocGenerator
{
    internal class Program
    {
        /// <summary>
        /// Holds the summary, per-parameter and returns text taken from one method's doc comment;
        /// the empty defaults stand in for any tag that is absent.
        /// </summary>
        internal class CommentBlock
        {
            public string MethodComment { get; set; } = string.Empty;
            public Dictionary<string, string> ParametersComment { get; set; } = new Dictionary<string, string>();
            public string ReturnComment { get; set; } = string.Empty;
        }

        //本次运行已写过的md文件, 重载方法追加到同一文件
        static HashSet<string> writtenFiles = new HashSet<string>();

        /// <summary>
        /// Removes every "///" and wraps the remainder in a root element, so that sibling tags such
        /// as summary, param and returns form one well-formed XML document.
        /// </summary>
        static CommentBlock ParseComment(string comment)
        {
            CommentBlock commentBlock = new CommentBlock();

            //转为xml文档
            string xmlTxt = "<root>\n" + comment.Replace("///","") + "</root>";

            XmlDocument xmlDoc = new XmlDocument();

            try
            {
                xmlDoc.LoadXml(xmlTxt);
            }
            catch
            {
                // Malformed XML, for example an unclosed tag, yields an empty block rather than an
                // exception, so the page is still written, only without descriptions.
                return commentBlock;
            }


            // 获取summary元素的内部文本
            XmlNode? summaryNode = xmlDoc.SelectSingleNode("//summary");
            // The XPath "//summary" takes the first summary element at any depth; any later ones
            // are ignored.
            string? summaryText = summaryNode?.InnerText.Trim();

            // 获取param元素的name和描述文本
            XmlNodeList? paramNodes = xmlDoc.SelectNodes("//param");
            if (paramNodes != null)
            {
                foreach (XmlNode paramNode in paramNodes)
                {
                    // A param element without a name attribute is skipped.
                    string? paramName = paramNode?.Attributes?["name"]?.Value;
                    string? paramText = paramNode?.InnerText.Trim();
                    if (paramName != null)
                    {
                        // If two param tags share a name, the later text overwrites the earlier.
                        if (commentBlock.ParametersComment.ContainsKey(paramName))
                        {
                            commentBlock.ParametersComment[paramName] = paramText ?? "";
                        }
                        else
                        {
                            commentBlock.ParametersComment.Add(paramName, paramText ?? "");
                        }
                    }
                }
            }


            // 获取returns元素的内部文本
            XmlNode? returnsNode = xmlDoc.SelectSingleNode("//returns");
            string? returnsText = returnsNode?.InnerText.Trim();

            commentBlock.MethodComment = summaryText ?? "";
            commentBlock.ReturnComment = returnsText ?? "";

            return commentBlock;
        }

        static void ParseClass(ClassDeclarationSyntax classDeclaration)
        {
            string className = classDeclaration.Identifier.ValueText;

            // Relative to the working directory; an existing folder is reused without error.
            Directory.CreateDirectory(className);

            //获取所有的方法
            IEnumerable<MethodDeclarationSyntax> methods = classDeclaration.Members.OfType<MethodDeclarationSyntax>();

            foreach (MethodDeclarationSyntax method in methods)
            {
                //只处理公开方法
                if (method.Modifiers.Any(modifier => modifier.IsKind(SyntaxKind.PublicKeyword)))
                {
                    //方法名
                    string methodName = method.Identifier.ValueText;
                    //方法返回类型
                    string returnType = method.ReturnType.ToString();

                    //排除click方法
                    if (methodName.EndsWith("Click") == true)
                    {
                        // Methods whose names end in "Click", such as "SaveClick", get no page.
                        continue;
                    }


                    //获取方法定义前方的注释
                    var comment = method.GetLeadingTrivia().ToString();

                    //解析注释
                    var commentBlock = ParseComment(comment);

                    //创建md文件
                    string mdPath = Path.Combine(className,methodName + ".md");
                    // HashSet.Add returns false for a path already seen in this run. For overloads
                    // Get(int) and Get(string), the first creates Class/Get.md and the second
                    // appends a complete second section. Pages left from earlier runs are
                    // overwritten, because the set starts empty.
                    StreamWriter writer = writtenFiles.Add(mdPath) ? File.CreateText(mdPath) : File.AppendText(mdPath);

                    try
                    {
                        //方法名作为文章标题
                        writer.WriteLine("# " + methodName + "\n");

                        //方法注释作为方法定义
                        writer.WriteLine("## 定义\n");
                        writer.WriteLine(commentBlock.MethodComment + "\n");
                        writer.WriteLine("```CSharp");
                        // Stripping the attribute lists makes the first line the signature; if the
                        // signature spans several lines, only its first line is printed.
                        writer.WriteLine(method.WithAttributeLists(default).ToString().Split("\n")[0]);
                        writer.WriteLine("```");
                        writer.WriteLine();

                        //构造请求参数表
                        writer.WriteLine("## 请求参数\n");

                        // The table header is written only when parameters exist, so a
                        // parameterless method gets an empty section rather than a header-only
                        // table.
                        if (method.ParameterList.Parameters.Count > 0)
                        {
                            //md表头
                            writer.WriteLine("| 参数 | 类型 | 约束 | 说明 |");
                            writer.WriteLine("| - | - | - | - |");
                        }

                        foreach (var parameter in method.ParameterList.Parameters)
                        {
                            //参数名
                            var parameterName = parameter.Identifier.ValueText;
                            //参数类型
                            var parameterType = parameter.Type?.ToString();
                            //参数注释
                            var paramComment = string.Empty;
                            // A parameter without a matching param tag gets an empty description,
                            // and the constraint column is always left blank.
                            if (commentBlock.ParametersComment.ContainsKey(parameterName))
                            {
                                paramComment = commentBlock.ParametersComment[parameterName];
                            }

                            writer.WriteLine($"| {parameterName} | {parameterType} |  | {paramComment} |");

                        }
                        writer.WriteLine("\n");


                        writer.WriteLine("## 返回\n");
                        // The return type is the source text as written, for example "Task<int>",
                        // because no semantic model is built.
                        writer.WriteLine("类型: " + returnType);
                        writer.WriteLine(commentBlock.ReturnComment);
                        writer.WriteLine("\n");

                        // These three sections are emitted as empty headings for later hand
                        // editing.
                        writer.WriteLine("## 请求示例\n");

                        writer.WriteLine("## 错误处理\n");
                        writer.WriteLine("## 注意事项\n");

                    }
                    finally
                    {
                        // Disposing in finally closes and flushes the file even if a write throws.
                        writer.Dispose();
                    }



                }
            }


        }

        static void ParseFile(string filePath)
        {
            string sourceCode = File.ReadAllText(filePath);
            var syntaxTree = CSharpSyntaxTree.ParseText(sourceCode);

            CompilationUnitSyntax root = syntaxTree.GetCompilationUnitRoot();

            //目前只处理类

            IEnumerable<ClassDeclarationSyntax> classDeclarations = root.Members
                .OfType<BaseNamespaceDeclarationSyntax>()
                .SelectMany(namespaceDeclaration => namespaceDeclaration.Members)
                .OfType<ClassDeclarationSyntax>();

            // Only classes declared directly inside a block or file-scoped namespace are visited;
            // top-level and nested classes are not.
            foreach (ClassDeclarationSyntax classDeclaration in classDeclarations)
            {
                ParseClass(classDeclaration);
            }
        }

        static void Main(string[] args)
        {
            //输出用法
            if (args.Length == 0)
            {
                // Without arguments only the usage line is printed; otherwise only args[0] is
                // processed.
                Console.WriteLine("Usage: " + System.Diagnostics.Process.GetCurrentProcess().ProcessName + " <xxx.cs>");
            }
            else
            {
                //目前只处理一个文件
                ParseFile(args[0]);
            }
        }
    }
}
