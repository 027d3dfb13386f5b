/// <summary>
/// Loads a sibling assembly from the executable's folder and runs it as the Python __main__ module,
/// returning its exit code, or -1 after printing any exception's message.
/// </summary>
public class PythonMain {
    public static int Main() {
        try {
            string curDir = System.Environment.CurrentDirectory;
            // The relative name is resolved against the executable's folder rather than the
            // caller's, and the working directory is restored before the script runs.
            System.Environment.CurrentDirectory = new System.IO.FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location).Directory.FullName;
            string path = System.IO.Path.GetFullPath("script.exe.dll");
            System.Environment.CurrentDirectory = curDir;
            return IronPython.Runtime.Operations.PythonOps.InitializeModuleEx(System.Reflection.Assembly.LoadFile(path), "__main__", null, false, null);
        } catch (System.Exception ex) {
            System.Console.WriteLine("Error occurred: {0}", ex.Message);
            return -1;
        }
    }
}
