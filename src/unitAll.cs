/*
 * Collects static helpers: speech output through a native DLL when a named process is running,
 * wave playback through SoundPlayer and through MCI string commands, common file dialogs, text
 * loading and saving with encoding guessing, directory copy and delete, and launching or killing
 * processes. MciPlayer keeps path-to-alias maps, so a file must be opened before any per-file call
 * has an effect, and CloseAll empties them. Scr keeps a single SoundPlayer in a static field that
 * each play call replaces. The encoding readers try a fixed list of code pages and choose one by
 * measuring or spotting the replacement marker [FALLBACK].
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Text;
using System.Media;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

// 読み上げCLASS
class Scr
{
    /// <summary>
    /// Native entry points wrapped below; each wrapper first looks up the process by name and calls
    /// into the DLL only if one is found.
    /// </summary>
    [DllImport("PCTKUSR.DLL", EntryPoint = "PCTKPRead")]
    private static extern void PCTKPRead(string lpszString, uint priority, bool analyze);

    [DllImport("PCTKUSR.DLL", EntryPoint = "PCTKGetVStatus")]
    private static extern bool PCTKGetVStatus();

    [DllImport("PCTKUSR.DLL", EntryPoint = "PCTKVReset")]
    private static extern void PCTKVReset();

    /// <summary>
    /// Queues the text at priority 5, then loops on the status call with no sleep until it returns
    /// false, so the calling thread is held for the whole utterance.
    /// </summary>
    public static void speaking(string txt)
    {
        // PC-Talkerが起動している場合のみ読み上げ、終わるまで待つ
        if (Process.GetProcessesByName("PCTalker").Length > 0)
        {
            PCTKPRead(txt, 5, true);
            do
            {
            } while (PCTKGetVStatus());
        }
    }

    /// <summary>
    /// Same read call at priority 1, but it returns at once, so speech runs while the caller
    /// continues.
    /// </summary>
    public static void speak(string txt)
    {
        // PC-Talkerが起動している場合のみ読み上げる
        if (Process.GetProcessesByName("PCTalker").Length > 0)
        {
            PCTKPRead(txt, 1, true);
        }
    }

    /// <summary>
    /// Returns 1 only when the process is running and the status call reports true; returns 0 in
    /// every other case, including when the process is absent.
    /// </summary>
    public static int check()
    {
        if (Process.GetProcessesByName("PCTalker").Length > 0)
        {
            if (PCTKGetVStatus())
            {
                return 1;
            }
        }
        return 0;
    }

    /// <summary>
    /// Resets speech output only when the process is running; otherwise it does nothing.
    /// </summary>
    public static void stop()
    {
        if (Process.GetProcessesByName("PCTalker").Length > 0)
        {
            PCTKVReset();
        }
    }

    // =================================
    // 音声ファイル再生
    // =================================

    // waveファイル
    static SoundPlayer player;
    /// <summary>
    /// Each PlaySound variant builds a new SoundPlayer from the path and stores it in player, so
    /// StopSound can reach only the most recent one. Play returns immediately.
    /// </summary>
    public static void PlaySound0(string waveFile)
    {
        player = new SoundPlayer(waveFile);
        player.Play();
    }

    /// <summary>
    /// PlayLooping repeats the wave until it is stopped.
    /// </summary>
    public static void PlaySound1(string waveFile)
    {
        player = new SoundPlayer(waveFile);
        player.PlayLooping();
    }

    /// <summary>
    /// PlaySync blocks the caller until the wave ends; Program.ending relies on this so the closing
    /// sound finishes before Main returns.
    /// </summary>
    public static void PlaySound2(string waveFile)
    {
        player = new SoundPlayer(waveFile);
        player.PlaySync();
    }

    /// <summary>
    /// Does nothing if no sound has been played yet, because player starts out null.
    /// </summary>
    public static void StopSound()
    {
        if (player != null)
        {
            player.Stop();
        }
    }
}

/// <summary>
/// Wraps winmm's mciSendString: each opened file gets an alias, and every command is built as text
/// and addressed by that alias.
/// </summary>
public static class MciPlayer
{
    [DllImport("winmm.dll", EntryPoint = "mciSendString", SetLastError = true)]
    static extern int mciSendString(string command, StringBuilder returnValue, int returnLength, IntPtr winHandle);

    /// <summary>
    /// Maps each file path to its MCI alias; the path is the key that every per-file method looks
    /// up.
    /// </summary>
    static Dictionary<string, string> fileAliasMap = new Dictionary<string, string>();
    /// <summary>
    /// Holds true once CheckFinishedFiles has reported a file as stopped, and from Open until the
    /// file is first played. Every play command resets it to false.
    /// </summary>
    static Dictionary<string, bool> fileFinishedMap = new Dictionary<string, bool>();
    /// <summary>
    /// Source of the next alias number. CloseAll resets it to 0, so aliases such as audio0 are
    /// reused after a close.
    /// </summary>
    static int aliasCounter = 0;

    /// <summary>
    /// Opens each path once, because a path already in the map is skipped. Example: Open({a,b}) on
    /// an empty map gives a→audio0 and b→audio1 and leaves the counter at 2; a later Open({b,c})
    /// adds only c→audio2.
    /// </summary>
    public static void Open(string[] filePaths)
    {
        foreach (string filePath in filePaths)
        {
            if (!fileAliasMap.ContainsKey(filePath))
            {
                string alias = $"audio{aliasCounter}";
                string openCommand = $"open \"{filePath}\" alias {alias}";
                mciSendString(openCommand, null, 0, IntPtr.Zero);
                
                fileAliasMap[filePath] = alias;
                // Marks the new file as finished so that CheckFinishedFiles does not report it
                // before its first play.
                fileFinishedMap[filePath] = true;
                aliasCounter++;
            }
        }
    }


    /// <summary>
    /// Sends play to every alias in map order and clears each finished flag, so CheckFinishedFiles
    /// can report each file once when it stops.
    /// </summary>
    public static void PlayAll()
    {
        foreach (var entry in fileAliasMap)
        {
            string playCommand = $"play {entry.Value} notify";
            mciSendString(playCommand, null, 0, IntPtr.Zero);
            
            fileFinishedMap[entry.Key] = false;
        }
    }


    /// <summary>
    /// Seeks each alias to its start before playing, so files that ran to the end or were stopped
    /// part way restart from the beginning; the flags are cleared as in PlayAll.
    /// </summary>
    public static void SeekToStartAndPlayAll()
    {
        foreach (var entry in fileAliasMap)
        {
            string alias = entry.Value;
            mciSendString($"seek {alias} to start", null, 0, IntPtr.Zero);
            mciSendString($"play {alias} notify", null, 0, IntPtr.Zero);
            fileFinishedMap[entry.Key] = false;
        }
    }


    /// <summary>
    /// Moves every file to its end without playing and leaves the finished flags unchanged.
    /// </summary>
    public static void SeekToEndAll()
    {
        foreach (var entry in fileAliasMap)
        {
            string alias = entry.Value;
            mciSendString($"seek {alias} to end", null, 0, IntPtr.Zero);
        }
    }

    /// <summary>
    /// Pauses every open alias; ResumeAll continues each one from where it was paused.
    /// </summary>
    public static void PauseAll()
    {
        foreach (var alias in fileAliasMap.Values)
        {
            mciSendString($"pause {alias}", null, 0, IntPtr.Zero);
        }
    }

    public static void ResumeAll()
    {
        foreach (var alias in fileAliasMap.Values)
        {
            mciSendString($"resume {alias}", null, 0, IntPtr.Zero);
        }
    }

    /// <summary>
    /// Closes every alias and empties both maps, so every per-file method is a no-op until Open is
    /// called again.
    /// </summary>
    public static void CloseAll()
    {
        foreach (var alias in fileAliasMap.Values)
        {
            mciSendString($"close {alias}", null, 0, IntPtr.Zero);
        }
        fileAliasMap.Clear();
        fileFinishedMap.Clear();
        aliasCounter = 0;
    }

    /// <summary>
    /// Reads each file's position and sends play from that position plus milliseconds; at 5000 with
    /// 3000 it plays from 8000. This starts playback even if the file was paused, and the finished
    /// flag is left as it was.
    /// </summary>
    public static void SeekForwardAll(int milliseconds)
    {
        foreach (var entry in fileAliasMap)
        {
            long position = GetPosition(entry.Key);
            long newPosition = position + milliseconds;
            string seekCommand = $"play {entry.Value} from {newPosition}";
            mciSendString(seekCommand, null, 0, IntPtr.Zero);
        }
    }


    /// <summary>
    /// Like SeekForwardAll but moves back, clamped at 0: position 2000 with 5000 gives max(0,
    /// -3000) = 0, so playback restarts from the beginning.
    /// </summary>
    public static void SeekBackwardAll(int milliseconds)
    {
        foreach (var entry in fileAliasMap)
        {
            long position = GetPosition(entry.Key);
            long newPosition = Math.Max(0, position - milliseconds); // ミリ秒単位で移動
            string seekCommand = $"play {entry.Value} from {newPosition}";
            mciSendString(seekCommand, null, 0, IntPtr.Zero);
        }
    }


    /// <summary>
    /// Asks MCI for the position status into a 128-character buffer and parses it as an int;
    /// returns -1 when the path was never opened or the reply is not a whole number.
    /// </summary>
    public static long GetPosition(string filePath)
    {
        if (fileAliasMap.ContainsKey(filePath))
        {
            string alias = fileAliasMap[filePath];
            StringBuilder posString = new StringBuilder(128);
            mciSendString($"status {alias} position", posString, posString.Capacity, IntPtr.Zero);
            if (int.TryParse(posString.ToString(), out int positionMilliseconds))
            {
                return positionMilliseconds;
            }
        }
        return -1;
    }


    /// <summary>
    /// Seeks without playing; a path that was never opened is ignored.
    /// </summary>
    public static void SetPosition(string filePath, int milliseconds)
    {
        if (fileAliasMap.ContainsKey(filePath))
        {
            string alias = fileAliasMap[filePath];
            string seekCommand = $"seek {alias} to {milliseconds}";
            mciSendString(seekCommand, null, 0, IntPtr.Zero);
        }
    }

    /// <summary>
    /// Clamps the volume into 0..1000 before sending it: 1500 becomes 1000 and -20 becomes 0.
    /// </summary>
    public static void SetVolume(string filePath, int volume)
    {
        if (fileAliasMap.ContainsKey(filePath))
        {
            string alias = fileAliasMap[filePath];
            int clampedVolume = Math.Max(0, Math.Min(1000, volume));
            string volumeCommand = $"setaudio {alias} volume to {clampedVolume}";
            mciSendString(volumeCommand, null, 0, IntPtr.Zero);
        }
    }

    /// <summary>
    /// True only when the trimmed mode reply equals playing, ignoring case; paused, stopped or an
    /// unopened path all give false.
    /// </summary>
    public static bool IsPlaying(string filePath)
    {
        if (fileAliasMap.ContainsKey(filePath))
        {
            string alias = fileAliasMap[filePath];
            StringBuilder statusString = new StringBuilder(128);
            mciSendString($"status {alias} mode", statusString, statusString.Capacity, IntPtr.Zero);
            return statusString.ToString().Trim().Equals("playing", StringComparison.OrdinalIgnoreCase);
        }
        return false;
    }

    /// <summary>
    /// Polls every alias and returns the paths whose mode is now stopped while their flag is still
    /// false, then sets the flag so each stop is reported once. Ends are noticed only when this is
    /// called again; a file whose flag is true, such as one opened but never played, is never
    /// returned.
    /// </summary>
    public static List<string> CheckFinishedFiles()
    {
        List<string> finishedFiles = new List<string>();

        foreach (var entry in fileAliasMap)
        {
            StringBuilder statusString = new StringBuilder(128);
            mciSendString($"status {entry.Value} mode", statusString, statusString.Capacity, IntPtr.Zero);
            string status = statusString.ToString().Trim().ToLower();

            if (status == "stopped" && fileFinishedMap.ContainsKey(entry.Key) && !fileFinishedMap[entry.Key])
            {
                fileFinishedMap[entry.Key] = true;
                finishedFiles.Add(entry.Key);
            }
        }

        return finishedFiles;
    }

    public static void Play(string filePath)
    {
        if (fileAliasMap.ContainsKey(filePath))
        {
            string alias = fileAliasMap[filePath];
            string playCommand = $"play {alias} notify";
            mciSendString(playCommand, null, 0, IntPtr.Zero);
            fileFinishedMap[filePath] = false;
        }
    }

    /// <summary>
    /// Stops the alias without touching its finished flag, so a file started by a play call is
    /// returned by the next CheckFinishedFiles.
    /// </summary>
    public static void Stop(string filePath)
    {
        if (fileAliasMap.ContainsKey(filePath))
        {
            string alias = fileAliasMap[filePath];
            mciSendString($"stop {alias}", null, 0, IntPtr.Zero);
        }
    }

    /// <summary>
    /// Clamps speed into 50..2000 before the set command; 3000 becomes 2000 and 10 becomes 50.
    /// </summary>
    public static void SetPlaybackSpeed(string filePath, int speed)
    {
        if (fileAliasMap.ContainsKey(filePath))
        {
            string alias = fileAliasMap[filePath];
            int clampedSpeed = Math.Max(50, Math.Min(2000, speed)); // 50～2000の範囲にクランプ
            string speedCommand = $"set {alias} speed {clampedSpeed}";
            mciSendString(speedCommand, null, 0, IntPtr.Zero);
        }
    }
}

/// <summary>
/// Wraps the common dialogs; the file dialogs start in the user's Documents folder held in
/// documents.
/// </summary>
class SetDialog
{
    static string documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
    // フォルダブラウザ
    public static string folder()
    {
        // フォルダ
        FolderBrowserDialog fbd = new FolderBrowserDialog();

        //上部に表示する説明テキストを指定する
        fbd.Description = "フォルダを選択してください。";
        //ルートとするSpecialFolderを選択する。
        fbd.RootFolder = Environment.SpecialFolder.Desktop;
        // With RootFolder set to Desktop, the initial selection is the root of drive C.
        fbd.SelectedPath = @"c:\";
        //ユーザーが新しいフォルダを作成できるようにする
        fbd.ShowNewFolderButton = true;

        //ダイアログを表示する
        string folder;
        // Returns the selected path, or an empty string on cancel; the dialog is disposed either
        // way.
        if (fbd.ShowDialog() == DialogResult.OK)
        {
            folder = fbd.SelectedPath;
        }
        else
        {
            folder = "";
        }

        fbd.Dispose();
        return folder;
    }

    /// <summary>
    /// Shared by open and openpath; each call overwrites it with its own result.
    /// </summary>
    static string res = "";

    // ファイルオープンダイアログ
    public static string open(string mojicode = "UTF-8")
    {
        // Reads the chosen file as text in the encoding named by mojicode, UTF-8 by default, and
        // returns the whole content; on cancel the fixed Japanese message is returned in place of
        // content.
        OpenFileDialog ofd = new OpenFileDialog();

        //はじめのファイル名を指定しておく
        ofd.FileName = "*.*";
        //はじめに表示されるフォルダを指定する
        ofd.InitialDirectory = documents;
        //[ファイルの種類] ボックスに表示される選択肢を指定する
        ofd.Filter =
           "TXTファイル(*.txt)|*.txt|" +
            "HTMLファイル(*.html;*.htm)|*.html;*.htm|" +
            "すべてのファイル(*.*)|*.*";
        //[ファイルの種類] ボックスの初期値を指定する
        ofd.FilterIndex = 1;
        //タイトルを設定する
        ofd.Title = "開くファイルを選択してください";
        //デフォルトの拡張子を指定する
        ofd.DefaultExt = ".txt";
        //ダイアログボックスを元のフォルダに戻す
        ofd.RestoreDirectory = true;

        //ダイアログを表示する
        if (ofd.ShowDialog() == DialogResult.OK)
        {
            //OKボタンがクリックされたとき、選択されたファイル名を
            //ストリーム作成
            Stream stream = ofd.OpenFile();

            if (stream != null)
            {
                // Encoding.GetEncoding throws for a name it does not know, before anything is
                // read.
                StreamReader sr = new StreamReader(stream, System.Text.Encoding.GetEncoding(mojicode));
                res = sr.ReadToEnd();

                //閉じる
                sr.Close();
                stream.Close();
            }
        }
        else
        {
            //「キャンセル」ボタンがクリックされたとき
            res = "からのファイルです。";
        }

        return res;
    }

    // ファイルオープンダイアログPath
    public static string openpath()
    {
        // Returns only the chosen path and does not open the file; on cancel the result is a fixed
        // message rather than a path, so a caller that uses it as a path must test for it first.
        OpenFileDialog ofd = new OpenFileDialog();

        //はじめのファイル名を指定しておく
        ofd.FileName = "*.*";
        //はじめに表示されるフォルダを指定する
        ofd.InitialDirectory = documents;
        //[ファイルの種類] ボックスに表示される選択肢を指定する
        ofd.Filter =
           "TXTファイル(*.txt)|*.txt|" +
            "HTMLファイル(*.html;*.htm)|*.html;*.htm|" +
            "すべてのファイル(*.*)|*.*";
        //[ファイルの種類] ボックスの初期値を指定する
        ofd.FilterIndex = 1;
        //タイトルを設定する
        ofd.Title = "開くファイルを選択してください";
        //デフォルトの拡張子を指定する
        ofd.DefaultExt = ".txt";
        //ダイアログボックスを元のフォルダに戻す
        ofd.RestoreDirectory = true;

        //ダイアログを表示する
        if (ofd.ShowDialog() == DialogResult.OK)
        {
            res = ofd.FileName;
        }
        else
        {
            res = "キャンセルされました";
        }

        return res;
    }

    // ファイルオープンダイアログ 複数ファイル選択
    public static string[] opens()
    {
        // Same setup as open plus Multiselect, and it returns the list of names instead of file
        // content.
        OpenFileDialog ofd = new OpenFileDialog();

        //はじめのファイル名を指定しておく
        ofd.FileName = "*.*";
        //はじめに表示されるフォルダを指定する
        ofd.InitialDirectory = documents;
        //[ファイルの種類] ボックスに表示される選択肢を指定する
        ofd.Filter =
           "TXTファイル(*.txt)|*.txt|" +
            "HTMLファイル(*.html;*.htm)|*.html;*.htm|" +
            "すべてのファイル(*.*)|*.*";
        //[ファイルの種類] ボックスの初期値を指定する
        ofd.FilterIndex = 1;
        //タイトルを設定する
        ofd.Title = "開くファイルを選択してください";
        //デフォルトの拡張子を指定する
        ofd.DefaultExt = ".txt";
        //複数選択を許可し、ダイアログボックスを元のフォルダに戻す
        ofd.Multiselect = true;
        ofd.RestoreDirectory = true;

        //ダイアログを表示する
        if (ofd.ShowDialog() == DialogResult.OK)
        {

            return ofd.FileNames;
        }
        else
        {
            // Both branches return FileNames, so the result itself carries no sign of whether OK
            // was pressed.
            return ofd.FileNames;
        }
    }

    // セーブダイアログ utf8Only
    public static string utfSave(string str)
    {
        //SaveFileDialogクラスのインスタンスを作成
        SaveFileDialog dlg = new SaveFileDialog();

        //はじめに表示されるフォルダを指定する
        dlg.InitialDirectory = documents;
        //[ファイルの種類]に表示される選択肢を指定する
        dlg.Filter =
           "TXTファイル(*.txt)|*.txt|" +
            "HTMLファイル(*.html;*.htm)|*.html;*.htm|" +
            "すべてのファイル(*.*)|*.*";
        //[ファイルの種類]ではじめに選択されるものを指定する
        dlg.FilterIndex = 1;
        //タイトルを設定する
        dlg.Title = "名前を付けて保存";
        //ダイアログボックスを閉じる前に現在のディレクトリを復元するようにする
        dlg.RestoreDirectory = true;
        //既に存在するファイル名を指定したとき警告する
        //デフォルトでTrueなので指定する必要はない
        dlg.OverwritePrompt = true;
        // Stays empty unless OK is pressed, so an empty return means the dialog was cancelled.
        string path = "";
        //ダイアログを表示する
        if (dlg.ShowDialog() == DialogResult.OK)
        {
            //OKボタンがクリックされたとき
            using (Stream stream = dlg.OpenFile())
            {
                path = dlg.FileName;
                if (stream != null)
                {
                    // A StreamWriter with no encoding argument writes UTF-8 without a byte order
                    // mark; disposing it also closes the dialog's stream before the outer using
                    // does.
                    using (StreamWriter sw = new StreamWriter(stream))
                    {
                        sw.Write(str);
                    }
                }
            }
        }
        return path;
    }

    // セーブダイアログ sjisOnly
    public static string sjisSave(string str)
    {
        //SaveFileDialogクラスのインスタンスを作成
        SaveFileDialog dlg = new SaveFileDialog();
        // Resolved before the dialog is shown, so if the Shift_JIS code page is unavailable
        // GetEncoding throws here.
        System.Text.Encoding enc = System.Text.Encoding.GetEncoding("Shift_JIS");
        //はじめに表示されるフォルダを指定する
        dlg.InitialDirectory = documents;
        //[ファイルの種類]に表示される選択肢を指定する
        dlg.Filter =
           "TXTファイル(*.txt)|*.txt|" +
            "HTMLファイル(*.html;*.htm)|*.html;*.htm|" +
            "すべてのファイル(*.*)|*.*";
        //[ファイルの種類]ではじめに選択されるものを指定する
        dlg.FilterIndex = 1;
        //タイトルを設定する
        dlg.Title = "名前を付けて保存";
        //ダイアログボックスを閉じる前に現在のディレクトリを復元するようにする
        dlg.RestoreDirectory = true;
        //既に存在するファイル名を指定したとき警告する
        //デフォルトでTrueなので指定する必要はない
        dlg.OverwritePrompt = true;
        string path = "";
        //ダイアログを表示する
        if (dlg.ShowDialog() == DialogResult.OK)
        {
            //OKボタンがクリックされたとき
            using (Stream stream = dlg.OpenFile())
            {
                path = dlg.FileName;
                if (stream != null)
                {
                    // Shift_JIS
                    using (StreamWriter sw = new StreamWriter(stream, enc))
                    {
                        sw.Write(str);
                    }
                }
            }
        }
        return path;
    }
}

/// <summary>
/// Path-based file helpers: load and save in fixed encodings, deletes that clear read-only
/// attributes first, recursive directory copy, and readers that guess the encoding.
/// </summary>
class SetFile
{
    // テキストファイルを開く文字コードがわかる場合
    public static string load(string path, string mojicode = "UTF-8")
    {
        string str;
        // Reads the whole file into one string; the encoding name must be one that GetEncoding
        // knows.
        StreamReader st = new StreamReader(path, System.Text.Encoding.GetEncoding(mojicode));
        str = st.ReadToEnd();
        st.Close();
        return str;
    }

    // utf8で保存
    public static void utfSave(string path, string str)
    {
        System.Text.Encoding.GetEncoding("UTF-8");

        // With no encoding argument the writer uses UTF-8 without a byte order mark; false
        // overwrites any existing file, and WriteLine adds a line break after str.
        var sw = new StreamWriter(path, false);
        sw.WriteLine(str);
        sw.Close();
    }

    // sjisで保存
    public static void sjisSave(string path, string str)
    {
        // Shift_JIS
        Encoding enc = Encoding.GetEncoding("Shift_JIS");
        // Shift_JIS writer that overwrites the file; as in utfSave, a line break is added after
        // str.
        var sw = new StreamWriter(path, false, enc);
        sw.WriteLine(str);
        sw.Close();
    }

    // ファイル削除
    public static void delete(string path)
    {
        // FileInfo.Delete raises no error for a missing file, so Exists only guards the attribute
        // change.
        FileInfo fi = new FileInfo(path);

        //読み取り属性がある時は、読み取り属性を削除
        if (fi.Exists && (fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
        {
            // Setting Normal replaces all attributes, not just ReadOnly, which is harmless here
            // because the file is deleted next.
            fi.Attributes = FileAttributes.Normal;
        }

        fi.Delete();
    }

    // ディレクトリごとコピーする
    public static void CopyDirectory(string sourceDirName, string destDirName)
    {
        //コピー先のディレクトリがなければ作成する
        if (Directory.Exists(destDirName) == false)
        {
            Directory.CreateDirectory(destDirName);
            // The source folder's attributes are copied only when the destination is created here;
            // an existing destination keeps its own.
            File.SetAttributes(destDirName, File.GetAttributes(sourceDirName));
        }

        //コピー先のディレクトリ名の末尾に"\"をつける
        if (destDirName[destDirName.Length - 1] != Path.DirectorySeparatorChar)
            destDirName = destDirName + Path.DirectorySeparatorChar;

        //コピー元のディレクトリにあるファイルをコピー先にコピーする
        string[] files = Directory.GetFiles(sourceDirName);
        // Files at this level are copied with overwrite on, so files of the same name already in
        // the destination are replaced.
        foreach (string file in files)
        {
            File.Copy(file, destDirName + Path.GetFileName(file), true);
        }

        //コピー元のディレクトリにあるディレクトリについて再帰的に呼び出す
        string[] dirs = Directory.GetDirectories(sourceDirName);
        // Each subfolder recurses under the destination with the same name; src\a\b maps to
        // dest\a\b.
        foreach (string dir in dirs)
            CopyDirectory(dir, destDirName + Path.GetFileName(dir));
    }

    // ディレクトリごと削除する
    public static void DeleteDirectory(string dir)
    {
        // Clears read-only across the whole tree first, because a recursive delete fails on
        // read-only entries.
        DirectoryInfo di = new DirectoryInfo(dir);

        //フォルダ以下のすべてのファイル、フォルダの属性を削除
        RemoveReadonlyAttribute(di);

        //フォルダを根こそぎ削除
        di.Delete(true);
    }

    // フォルダ以下の全ファイルの読み取り属性を解除
    public static void RemoveReadonlyAttribute(DirectoryInfo dirInfo)
    {
        //フォルダの属性を削除
        if ((dirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
        {
            // Setting Normal clears the folder's other attributes too.
            dirInfo.Attributes = FileAttributes.Normal;
        }

        //フォルダ内の全ファイルの属性を削除
        foreach (FileInfo fileInfo in dirInfo.GetFiles())
        {
            if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                fileInfo.Attributes = FileAttributes.Normal;
            }
        }

        //サブフォルダを取得して、再帰的に属性を削除する
        foreach (DirectoryInfo di in dirInfo.GetDirectories())
        {
            // Recurses depth-first into every subfolder.
            RemoveReadonlyAttribute(di);
        }
    }
    // =============================================================
    // ReadTextFile
    // =============================================================
    // テキストファイルをUTF-8かlatin-1か、日本で使われている文字コードを調べて読み込む
    public static string ReadTextFile(string path)
    {
        System.Text.Encoding enc;
        // Discards the detected encoding and returns only the text.
        return ReadTextFile(path, out enc);
    }

    // エンコーディング付きでファイルを読み込む
    public static string ReadTextFile(string path, out System.Text.Encoding enc)
    {
        // One replacement fallback is shared by every candidate encoding; each byte sequence a
        // candidate cannot decode becomes the ten characters [FALLBACK].
        var replacement = new System.Text.DecoderReplacementFallback("[FALLBACK]");
        Func<int, System.Text.Encoding> makeEnc = (cp) =>
        {
            // GetEncoding returns a read-only instance and setting DecoderFallback on it throws,
            // so the encoding is cloned first.
            var e = (System.Text.Encoding)System.Text.Encoding.GetEncoding(cp).Clone();
            e.DecoderFallback = replacement; // 失敗文字を "[FALLBACK]"
            return e;
        };

        // 試すコードページ
        var codepages = new[] { 65001, 932, 1200, 1201, 51932 }; // UTF-8, CP932, UTF-16LE, UTF-16BE, EUC-JP
        string best = null;
        int bestScore = int.MaxValue;
        enc = null;

        // バイト読み込み
        byte[] bytes = System.IO.File.ReadAllBytes(path);

        foreach (var cp in codepages)
        {
            var e = makeEnc(cp);
            // Every candidate decodes the full byte array, so the whole file is decoded five
            // times.
            string s = e.GetString(bytes);

            // 致命的な失敗があると FALLBACK 文字が挿入される想定
            int score = System.Text.Encoding.UTF8.GetByteCount(s); // 単純な誤り検出

            // The score is the UTF-8 byte count of the decoded text, and the lowest wins; each
            // fallback insertion adds ten bytes, so a candidate that fails more often tends to
            // lose. An empty file scores 0 under UTF-8, the first candidate, which wins with an
            // empty string.
            if (score < bestScore)
            {
                bestScore = score;
                best = s;
                enc = e;
            }
        }
        return best;
    }

    /// <summary>
    /// Detects the encoding from the first 8192 bytes, then decodes the whole file with it in 64 KB
    /// reads; byte order mark detection is off, so the detected encoding is used as it is.
    /// </summary>
    public static string ReadLargeTextFile(string path)
    {
        var enc = DetectEncoding(path, 8192);
        if (enc == null)
            throw new InvalidOperationException("エンコーディングを判定できませんでした。");

        // 64KB のチャンクで同期読み
        StringBuilder sb = new StringBuilder();
        using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize: 64 * 1024))
        using (var sr = new StreamReader(fs, enc, detectEncodingFromByteOrderMarks: false, bufferSize: 64 * 1024))
        {
            char[] buf = new char[64 * 1024];
            int n;
            // Read returns 0 only at the end of the stream; each chunk of n characters is appended
            // in order.
            while ((n = sr.Read(buf, 0, buf.Length)) > 0)
            {
                sb.Append(buf, 0, n);
            }
        }
        return sb.ToString();
    }

    // エンコーディング判定
    static System.Text.Encoding DetectEncoding(string path, int bufferSize)
    {
        // Tried in this order, and the first code page that decodes the preview cleanly is taken,
        // so UTF-8 wins whenever the preview is valid UTF-8.
        int[] codepages = { 65001, 932, 1200, 1201, 51932 }; // UTF-8, CP932, UTF-16LE, UTF-16BE, EUC-JP
        byte[] preview = new byte[bufferSize];
        System.Text.Encoding bestEnc = null;

        using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize))
        {
            // A single Read fills up to bufferSize bytes; n is smaller for short files and 0 for
            // an empty one.
            int n = fs.Read(preview, 0, preview.Length);

            foreach (var cp in codepages)
            {
                try
                {
                    // GetEncoding with explicit fallbacks returns an instance that already carries
                    // them, so no clone is needed; any exception for a code page is swallowed and
                    // the next one is tried.
                    var e = System.Text.Encoding.GetEncoding(cp, System.Text.EncoderFallback.ReplacementFallback, new System.Text.DecoderReplacementFallback("[FALLBACK]"));
                    string s = e.GetString(preview, 0, n);
                    // A candidate is accepted only if it yields at least one character and no
                    // marker; an empty file therefore selects none and falls through to UTF-8.
                    if (s.Length > 0 && !s.Contains("[FALLBACK]")) // FALLBACK のような異常文字がないかチェック
                    {
                        bestEnc = e;
                        break;
                    }
                }
                catch { }
            }
        }
        return bestEnc ?? System.Text.Encoding.UTF8; // デフォルト fallback は UTF-8
    }
}

/// <summary>
/// Asynchronous counterpart of ReadLargeTextFile, with the same code-page order, 8192-byte preview
/// and 64 KB chunked decode, but the file reads are awaited.
/// </summary>
class FileLoadEncode
{
    public static async Task<string> ReadLargeTextFileAsync(string path)
    {
        System.Text.Encoding enc = await DetectEncodingAsync(path, 8192);
        if (enc == null)
            throw new InvalidOperationException("エンコーディングを判定できませんでした。");
        StringBuilder sb = new StringBuilder();
        // バッファ付き FileStream（非同期フラグON）
        using (var fs = new FileStream(
            path, FileMode.Open, FileAccess.Read, FileShare.Read,
            bufferSize: 64 * 1024, useAsync: true))
        using (var sr = new StreamReader(
            fs, enc, detectEncodingFromByteOrderMarks: false, bufferSize: 64 * 1024))
        {
            char[] buf = new char[64 * 1024];
            int n;
            // The stream was opened with useAsync, so ReadAsync can use overlapped I/O instead of
            // holding a thread.
            while ((n = await sr.ReadAsync(buf, 0, buf.Length)) > 0)
            {
                sb.Append(buf, 0, n);
            }
        }
        return sb.ToString();
    }
    // 非同期で先頭だけ読んで判定
    private static async Task<System.Text.Encoding> DetectEncodingAsync(string path, int bufferSize)
    {
        int[] codepages = { 65001, 932, 1200, 1201, 51932 }; // UTF-8, CP932, UTF-16LE, UTF-16BE, EUC-JP
        System.Text.Encoding detected = null;

        // 先頭だけを非同期で読む
        byte[] preview = new byte[bufferSize];
        int previewLen;

        using (var fs = new FileStream(
            path, FileMode.Open, FileAccess.Read, FileShare.Read,
            bufferSize: bufferSize, useAsync: true))
        {
            // Awaits one read of up to bufferSize bytes; previewLen is 0 for an empty file, so no
            // candidate passes and UTF-8 is returned.
            previewLen = await fs.ReadAsync(preview, 0, preview.Length);

            foreach (var cp in codepages)
            {
                try
                {
                    var e = System.Text.Encoding.GetEncoding(cp, System.Text.EncoderFallback.ReplacementFallback, new System.Text.DecoderReplacementFallback("[FALLBACK]"));
                    string s = e.GetString(preview, 0, previewLen);
                    // Same acceptance rule as DetectEncoding: the text must be non-empty and free
                    // of the marker.
                    if (s.Length > 0 && !s.Contains("[FALLBACK]"))
                    {
                        detected = e;
                        break;
                    }
                }
                catch { }
            }
        }

        return detected ?? System.Text.Encoding.UTF8;
    }
}


// 外部アプリの実行
class Execute
{
    /// <summary>
    /// ShellExecuteA is the ANSI entry point, so the strings are marshalled in the system code
    /// page.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("shell32.dll", EntryPoint = "ShellExecuteA")]
    static extern void ShellExecuteA(int hwnd, string lpVerb, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

    /// <summary>
    /// Quotes the executable path, and quotes param as well unless it already starts with a quote:
    /// C:\my file.txt is passed as "C:\my file.txt", while "x" -y goes unchanged. sw is the
    /// show-window value, 1 by default.
    /// </summary>
    public static void start(string exepath = "", string param = "", int sw = 1)
    {
        if (param.StartsWith("\""))
        {
            ShellExecuteA(0, "open", "\"" + exepath + "\"", param, "", sw);
        }
        else
        {
            ShellExecuteA(0, "open", "\"" + exepath + "\"", "\"" + param + "\"", "", sw);
        }
    }

    /// <summary>
    /// Same call, but param is passed unchanged, so several arguments stay separate.
    /// </summary>
    public static void start2(string exepath = "", string param = "", int sw = 1)
    {
        ShellExecuteA(0, "open", "\"" + exepath + "\"", param, "", sw);
    }
    // =============================================================
    // exeファイルを起動
    // =============================================================
    // ローカルパスを指定する場合
    public static void process(string exePath, string param = "", int sw = 1, int waitForExit = 0)
    {
        ProcessStartInfo sInfo = new System.Diagnostics.ProcessStartInfo();
        // The path goes without quotes (callers may have quoted it); Mono cannot open a URL or a
        // document itself, so such a file is handed to the desktop's opener, xdg-open.
        string file = exePath.Trim('"');
        sInfo.FileName = file;
        // Goes to the opener when the path is not an existing file or has an extension other than
        // .exe: notes.txt or a URL goes to xdg-open, while an existing C:\tools\a.exe runs
        // directly.
        if (!File.Exists(file) || (Path.HasExtension(file) && Path.GetExtension(file).ToLower() != ".exe"))
        {
            sInfo.FileName = "xdg-open";
            sInfo.Arguments = "\"" + file + "\"";
        }

        //アプリに渡すオプションを指定する。
        if (param != "")
        {
            // A non-empty param replaces Arguments entirely, including the quoted file set above
            // for the opener.
            sInfo.Arguments = param;
        }

        // ウィンドウの初期状態を設定
        if (sw == 0)
        {
            // sw values 0 to 3 map to hidden, normal, minimized and maximized; any other value
            // leaves the default style.
            sInfo.WindowStyle = ProcessWindowStyle.Hidden;
        }
        else if (sw == 1)
        {
            sInfo.WindowStyle = ProcessWindowStyle.Normal;
        }
        else if (sw == 2)
        {
            sInfo.WindowStyle = ProcessWindowStyle.Minimized;
        }
        else if (sw == 3)
        {
            sInfo.WindowStyle = ProcessWindowStyle.Maximized;
        }
        sInfo.UseShellExecute = true;

        //指定したアプリケーションを起動する。
        Process p = System.Diagnostics.Process.Start(sInfo);
        // Waits only when waitForExit is 1; Process.Start can return null when no new process is
        // started, hence the null-conditional call.
        if (waitForExit == 1)
        {
            p?.WaitForExit();
        }
    }

    // =============================================================
    // 指定したアプリケーションを起動する。
    public static void starting(string param)
    {
        // Starts whatever the string names through Process.Start, with no further options.
        System.Diagnostics.Process.Start(param);
    }

    // =============================================================
    // アプリケーションを終了させる
    public static void kill(string processName)
    {
        // Kills every running process with this name, and releases each Process object with Close
        // whether or not it had already exited.
        Process[] ps = Process.GetProcessesByName(processName);
        foreach (var p in ps)
        {
            if (p.HasExited == false)
            {
                p.Kill();
            }
            p.Close();
        }
    }

    // =============================================================
    // アプリが起動しているかを調べる
    // =============================================================
    // 戻り値は起動しているプロセスの数。起動していなければ0
    public static int check(string processName)
    {
        // プロセスの取得
        Process[] ps = Process.GetProcessesByName(processName);
        // Counts the processes with that exact name, given without the .exe extension.
        return ps.Length;
    }
}
