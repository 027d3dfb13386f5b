/*
 * Reads and writes INI entries through the Windows kernel32 profile functions, and offers static
 * async helpers for text files and directory trees. Each IniFile call goes straight to the file
 * named at construction; nothing is cached between calls. The text file helpers catch every
 * exception, show its message in a message box and return normally, so callers never see a
 * failure. The directory helpers let exceptions propagate. Deleting a tree first clears read-only
 * flags recursively so the recursive delete can remove those entries.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

/// <summary>
/// iniファイルを読込，書込むクラス
/// </summary>
public class IniFile {
    /// <summary>
    /// Passed unchanged to every profile call; a name without a directory is resolved by Windows,
    /// not against the current directory.
    /// </summary>
    private string filePath; // ファイルのパスをメンバー変数で持つ

    [DllImport("kernel32.dll")]
    private static extern int GetPrivateProfileString(
        string lpApplicationName,  // セクション名
        string lpKeyName,          // キー名
        string lpDefault,          // 見つからなかったときに返される文字列
        StringBuilder lpReturnedstring, // 取得した文字列
        int nSize,   // 格納先バッファのサイズ
        string lpFileName  // ini ファイルのファイル名
    );

    [DllImport("kernel32.dll")]
    private static extern int WritePrivateProfileString(
        string lpApplicationName,  // セクション名
        string lpKeyName,          // キー名
        string lpstring,           // 追加する文字列
        string lpFileName  // ini ファイルのファイル名
    );

    public IniFile(string filePath) {
        this.filePath = filePath; // メンバー変数にファイル名を格納
    }

    public string this[string section, string key] {
        set {// 書込み
            // The Win32 return value is ignored; assigning null deletes the key.
            WritePrivateProfileString(section, key, value, filePath);
        }
        get {// 読込み
            // Values longer than 255 characters are truncated to fit the buffer.
            int bufSize = 256;
            StringBuilder buf = new StringBuilder(bufSize);
            // A missing key or section yields an empty string, so absence and an empty value look
            // the same.
            GetPrivateProfileString(section, key, string.Empty, buf, buf.Capacity, filePath);
            return buf.ToString();
        }
    }

    public string GetValue(string section, string key, String defaultvalue) {
        int bufSize = 256;
        StringBuilder buf = new StringBuilder(bufSize);
        // Unlike the indexer, the caller's default is returned when the key is missing.
        GetPrivateProfileString(section, key, defaultvalue, buf, buf.Capacity, filePath);
        return buf.ToString();
    }
}

public class FileRelated {

    /// <summary>
    /// ファイル書込み(非同期)
    /// </summary>
    /// <param name="fileName"></param>
    /// <param name="text"></param>
    public static async Task WriteFileAsync(string fileName, string text) {
        try {
            // append is false, so an existing file is overwritten and a missing one is created.
            using(var sw = new StreamWriter(fileName, false))
            {
            	await sw.WriteAsync(text);
            }
        }
        catch(Exception ex) {
            MessageBox.Show(ex.Message);
        }
    }

    /// <summary>
    /// ファイルへ1行書込む(非同期)
    /// </summary>
    /// <param name="fileName"></param>
    /// <param name="text"></param>
    public static async Task WriteLineFileAsync(string fileName, string text) {
        try {
            // append is true, so each call adds one line at the end, creating the file if needed.
            using(var sw = new StreamWriter(fileName, true))
            {
            	await sw.WriteLineAsync(text);
            }
        }
        catch(Exception ex) {
            MessageBox.Show(ex.Message);
        }
    }

    /// <summary>
    /// ファイルへ1行書込む(非同期)
    /// </summary>
    /// <param name="fileName"></param>
    /// <param name="text"></param>
    public static async Task StreamWriterAsync(string fileName, string text) {
        try {
            // Behaves the same as WriteLineFileAsync.
            using (var sw = new StreamWriter(fileName, true)) {
                    await sw.WriteLineAsync(text);
            }
        }
        catch (Exception ex) {
            MessageBox.Show(ex.Message);
        }

    }

    /// <summary>
    /// ファイルの読込み（非同期）
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    public static async Task<string> LoadAsync(string fileName) {
        var text = "";
        try {
            using (var sr = new StreamReader(fileName)) {
                text = await sr.ReadToEndAsync();
            }
        }
        catch (Exception ex) {
            // On failure the initial empty string is returned, indistinguishable from an empty
            // file.
            MessageBox.Show(ex.Message);
        }
        return text;
    }

    /// <summary>
    /// ディレクトリのコピー(非同期)
    /// </summary>
    /// <param name="sourceDirName"></param>
    /// <param name="destDirName"></param>
    public static async Task CopyDirectoryAsync(string sourceDirName, string destDirName) {

        await Task.Run(() => {
            // Attributes are copied from the source only when the destination is newly created; an
            // existing destination keeps its own.
            if (!Directory.Exists(destDirName)) {
                Directory.CreateDirectory(destDirName);
                File.SetAttributes(destDirName, File.GetAttributes(sourceDirName));
            }
        });

        // Ensures plain concatenation forms paths: destination "out" becomes "out\" and file
        // "a.txt" is copied to "out\a.txt". An empty destination name throws here.
        if (destDirName[destDirName.Length - 1] != Path.DirectorySeparatorChar)
            destDirName = destDirName + Path.DirectorySeparatorChar;

        await Task.Run(() => {
            string[] files = Directory.GetFiles(sourceDirName);
            foreach (string file in files) {
                // The third argument overwrites existing files of the same name.
                File.Copy(file, destDirName + Path.GetFileName(file), true);
            }
        });

        var dirs = Directory.GetDirectories(sourceDirName);
        foreach (string dir in dirs) {
            // Subdirectories are copied one after another, depth first; each call repeats the
            // create, copy and recurse steps.
            await CopyDirectoryAsync(dir, destDirName + Path.GetFileName(dir));
        }
    }

    /// <summary>
    /// ディレクトリの削除(非同期)
    /// </summary>
    /// <param name="dir"></param>
    public static async Task DeleteDirectoryAsync(string dir) {
        var di = new DirectoryInfo(dir);
        // Read-only entries would make the recursive delete fail, so they are cleared first.
        await RemoveReadonlyAttributeAsync(di);
        await Task.Run(() => {
            di.Delete(true);
        });
    }

    /// <summary>
    /// DirectoryInfoオブジェクトが参照するディレクトリ以下にある
    /// すべてのファイル、ディレクトリの読み取り専用属性を削除する
    /// </summary>
    /// <param name="dirInfo">DirectoryInfoオブジェクト</param>
    public static async Task RemoveReadonlyAttributeAsync(DirectoryInfo dirInfo) {
        //ディレクトリの属性を読み取り専用なし にする
        if ((dirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            dirInfo.Attributes = FileAttributes.Normal;
        //ディレクトリ内のすべてのファイルの読み取り専用属性を削除
        foreach (FileInfo fi in dirInfo.GetFiles()) {
            // Assigning Normal replaces all attributes, so hidden or system flags are dropped as
            // well.
            if ((fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                fi.Attributes = FileAttributes.Normal;
        }

        // Nothing here is offloaded to another thread, so the whole tree walk runs on the caller's
        // thread.
        foreach (DirectoryInfo di in dirInfo.GetDirectories())
            await RemoveReadonlyAttributeAsync(di);
    }
}
