// Stand-in for the plug-in maker's Tech.CodeGeneration library (not served), only what
// src/ScriptRegion/ScriptRegion.cs calls: CreateCode<T> compiles the code as the body of a method that takes
// the given parameters and returns T, with the given imports and references, and Execute runs it. The
// compiling is handed to Roslyn (NuGet packages Microsoft.CodeAnalysis.CSharp and .VisualBasic).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.VisualBasic;

namespace Tech.CodeGeneration
{
    public class CodeParameter
    {
        public CodeParameter(string name, Type type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; private set; }
        public Type Type { get; private set; }
    }

    // 言語ごとのコンパイラ: コードを包むソースと、コンパイラが自分で加える参照
    public abstract class Compiler
    {
        internal abstract string Header(string[] imports, CodeParameter[] parameters, Type result);
        internal abstract string Footer(Type result);
        internal abstract string[] DefaultReferences { get; }
        internal abstract Compilation Compile(string source, IEnumerable<MetadataReference> references);
    }

    public static class Compilers
    {
        public static class CS
        {
            public static readonly Compiler Compiler = new CSharpCodeCompiler();
        }

        public static class VB
        {
            public static readonly Compiler Compiler = new VisualBasicCodeCompiler();
        }
    }

    class CSharpCodeCompiler : Compiler
    {
        internal override string Header(string[] imports, CodeParameter[] parameters, Type result)
        {
            var sb = new StringBuilder();
            foreach (string i in imports) sb.AppendLine("using " + i + ";");
            sb.AppendLine("public static class GeneratedCode {");
            sb.AppendLine("public static " + TypeName(result) + " Execute(" + string.Join(", ", parameters.Select(p => TypeName(p.Type) + " " + p.Name)) + ") {");
            return sb.ToString();
        }

        // コードが値を返さずに終わったときは既定値を返す
        internal override string Footer(Type result)
        {
            return "\nreturn default(" + TypeName(result) + ");\n}\n}\n";
        }

        internal override string[] DefaultReferences { get { return new[] { "mscorlib.dll" }; } }

        internal override Compilation Compile(string source, IEnumerable<MetadataReference> references)
        {
            return CSharpCompilation.Create("GeneratedCode" + Guid.NewGuid().ToString("N"), new[] { CSharpSyntaxTree.ParseText(source) }, references,
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        }

        private static string TypeName(Type type) { return "global::" + type.FullName.Replace('+', '.'); }
    }

    class VisualBasicCodeCompiler : Compiler
    {
        internal override string Header(string[] imports, CodeParameter[] parameters, Type result)
        {
            var sb = new StringBuilder();
            foreach (string i in imports) sb.AppendLine("Imports " + i);
            sb.AppendLine("Public Module GeneratedCode");
            sb.AppendLine("Public Function Execute(" + string.Join(", ", parameters.Select(p => p.Name + " As " + TypeName(p.Type))) + ") As " + TypeName(result));
            return sb.ToString();
        }

        internal override string Footer(Type result)
        {
            return "\nEnd Function\nEnd Module\n";
        }

        // vbc と同じく VB のランタイムも参照する
        internal override string[] DefaultReferences { get { return new[] { "mscorlib.dll", "Microsoft.VisualBasic.dll" }; } }

        internal override Compilation Compile(string source, IEnumerable<MetadataReference> references)
        {
            return VisualBasicCompilation.Create("GeneratedCode" + Guid.NewGuid().ToString("N"), new[] { VisualBasicSyntaxTree.ParseText(source) }, references,
                new VisualBasicCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        }

        private static string TypeName(Type type) { return "Global." + type.FullName.Replace('+', '.'); }
    }

    public static class CodeGenerator
    {
        // code をメソッドの本体としてコンパイルする。組み上がったアセンブリは tmpFolder に書いて読み込み、消す
        public static GeneratedCode<T> CreateCode<T>(Compiler compiler, string code, string tmpFolder, string[] imports, string[] references, CodeParameter[] parameters)
        {
            string header = compiler.Header(imports, parameters, typeof(T));
            int headerLines = header.Count(c => c == '\n');
            // 名前だけの参照（"System.dll" など）はフレームワークのフォルダから
            var metadata = compiler.DefaultReferences.Concat(references).Distinct()
                .Select(r => MetadataReference.CreateFromFile(Path.IsPathRooted(r) ? r : Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), r)));
            Compilation compilation = compiler.Compile(header + code + compiler.Footer(typeof(T)), metadata);

            Directory.CreateDirectory(tmpFolder);
            string file = Path.Combine(tmpFolder, compilation.AssemblyName + ".dll");
            try
            {
                var result = compilation.Emit(file);
                if (!result.Success)
                {
                    // 行番号はコードの中の行で
                    throw new Exception(string.Join(Environment.NewLine, result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error)
                        .Select(d => string.Format("({0}): {1}: {2}", d.Location.GetLineSpan().StartLinePosition.Line - headerLines + 1, d.Id, d.GetMessage()))));
                }
                Assembly assembly = Assembly.Load(File.ReadAllBytes(file));
                return new GeneratedCode<T>(assembly.GetType("GeneratedCode").GetMethod("Execute"));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }

    // コンパイルしたコード
    public class GeneratedCode<T>
    {
        private readonly MethodInfo _method;

        internal GeneratedCode(MethodInfo method)
        {
            _method = method;
        }

        public T Execute(object[] args)
        {
            try
            {
                return (T)_method.Invoke(null, args);
            }
            catch (TargetInvocationException ex)
            {
                // コードの中で起きた例外をそのまま伝える
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}
