// ビルド時の補助: IronPython で例のスクリプトを clr.CompileModules(<dll>, <py>, mainModule=<py>) し、ランチャーが読む script.exe.dll を作る。
public class CompileModules {
    public static void Main(string[] args) {
        var engine = IronPython.Hosting.Python.CreateEngine();
        var scope = engine.CreateScope();
        scope.SetVariable("dll", args[0]);
        scope.SetVariable("py", args[1]);
        engine.Execute("import clr\nclr.CompileModules(dll, py, mainModule=py)", scope);
    }
}
