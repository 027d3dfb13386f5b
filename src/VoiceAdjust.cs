/*
 * Two Windows Forms dialogs. EditForm is a help window: its constructor takes a key, builds the
 * controls, and then calls LoadHelpText to put the matching fixed Japanese text into a multiline
 * text box. VoiceAdjust asks for a volume value. When Run is clicked, it first copies
 * SetData.tmpPath to SetData.tmpBack and registers a menu-style caption through method1.addText,
 * both on a worker thread. It then runs tools\voiceAdjust.exe once for each entry in
 * SetData.SelectList, one after another, and closes. Both forms use the shared static SetData
 * fields only in VoiceAdjust.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Threading.Tasks;

/// <summary>
/// Help viewer. The text is chosen once, in the constructor, so changing helpKey after construction
/// would not change what is shown.
/// </summary>
public class EditForm : Form
{
	Label lblCaption;
	TextBox txtHelp;
	Button btnOk;
	Button btnCancel;
	/// <summary>
	/// Set only in the constructor and read only by LoadHelpText.
	/// </summary>
	string helpKey;
	/// <summary>
	/// The key must be one of "help1" through "help25". Any other value,
	/// including null, leaves the text box empty.
	/// </summary>
	public EditForm(string key)
	{
		helpKey = key;
		this.Text = "help";
		this.Size = new System.Drawing.Size(640, 480);
		this.StartPosition = FormStartPosition.CenterScreen;

		lblCaption = new Label() { Text = "説明:", Location = new System.Drawing.Point(20, 20), AutoSize = true };
		// Multiline is needed so the "\r\n" sequences in the help strings show as separate lines.
		// With only vertical scroll bars, long lines wrap and long texts such as the effects help
		// scroll downward. The box is not read-only, but this class never reads txtHelp.Text back,
		// so edits are simply discarded when the form closes.
		txtHelp = new TextBox() { Location = new System.Drawing.Point(20, 50), Size = new System.Drawing.Size(600, 300),  Multiline = true, ScrollBars = ScrollBars.Vertical };

		btnOk = new Button() { Text = "OK", Location = new System.Drawing.Point(380, 370), Size = new System.Drawing.Size(100, 40) };
		btnOk.Click += BtnOk_Click;
		// The OK button is hidden, so the only visible button is btnCancel; the window can also be
		// closed from its title bar.
		btnOk.Visible = false;
		// The caption is a Japanese close label; clicking it runs BtnCancel_Click, which closes
		// and disposes the form.
		btnCancel = new Button() { Text = "閉じる", Location = new System.Drawing.Point(500, 370), Size = new System.Drawing.Size(100, 40) };
		btnCancel.Click += BtnCancel_Click;

		this.Controls.Add(lblCaption);
		this.Controls.Add(txtHelp);
		this.Controls.Add(btnOk);
		this.Controls.Add(btnCancel);
		// This runs after the text box has been created and added to the form, because LoadHelpText()
		// writes into txtHelp.
		LoadHelpText();
	}
	/// <summary>
	/// Each check is a separate if rather than an else-if chain. The keys are all different, so at
	/// most one branch assigns helpText. The empty initial value is what is shown when no key matches.
	/// </summary>
	void LoadHelpText()
	{
		var helpText = "";
		if (helpKey == "help1")
		{
			helpText = "使い方の説明です。\r\n　メイン画面。\r\nListViewが配置されています。\r\nここに読み込んだファイル名が表示されます。\r\nファイル名一つが１トラックになります。\r\nこのアプリの操作のほとんどは、メニューからの操作で使用できます。\r\n\r\nCtrl+上下矢印で、トラックの移動ができます。\r\nShift+上下の矢印キーで、トラックの選択ができます。\r\nCtrl+Aで、すべてのトラックを選択します。\r\ndeleteで、選択されている項目を削除できます。\r\nCtrl+Spaceで、選択されているトラックを再生・停止します。\r\n【複数を選択している場合、同時再生を行います】\r\n\r\n　再生中の操作。\r\nCtrl+→で、５秒進め、Ctrl+Shift+→で、１５秒進めます。\r\nCtrl+←で、５秒戻し、Ctrl+Shift+←で、１５秒戻します。\r\nCtrl+Shift+Spaceで、先頭へ戻ります。\r\nCtrl+Cで、再生位置をクリップボードに転送します。\r\n【無音の挿入、選択した範囲を削除などで、Ctrl+Vで、再生位置を張り付けるなど、使用できます】\r\n";
		}
		if(helpKey == "help2")
		{
			helpText = "新規作成(Ctrl+N) \r\n作成中のデータをすべて削除して、新しく始めます。\r\n\r\n読み込み(Ctrl+O)　\r\n音のファイル(mp3やwavファイル)を読み込みます。\r\n【.mp3のファイルの場合には、.wavとして読み込まれます】\r\n\r\n連結読み込み\r\n現在選択されているトラックに、別のファイルを結合します。\r\n【複数選択はできません。もし、複数選択している場合には、一番上の項目が対象になります】\r\n\r\n書き出し(Ctrl+S) \r\n指定したファイル名で、指定したフォルダに.mp3として保存されます。\r\n【複数選択されている場合には、それらをミックスして出力されます】\r\n\r\nformat変換。\r\nmp3、wav、m4a、mp4、avi、wmv、mkvなどの形式をmp3、wav、m4aに変換します。\r\n実行すると、ファイルを開くダイアログが開きます。\r\n上記の拡張子のファイルを選択してエンターキーを押します。\r\nShiftキーを押しながら上下矢印キーで、複数ファイルを選択できます。\r\nCtrl+Aキーで、すべて選択します。\r\n\r\n各パラメータ\r\n形式変換 (WAV/MP3/m4a)\r\n上下矢印キーで選択します。\r\n\r\nビットレート (kbps)\r\n64、128、160、192、256、320から選択します。\r\n\r\nサンプリングレート (Hz) \r\n44100、48000から選択します。\r\n\r\nチャンネル数： 1 monaural 2 stereo\r\n1 monaural か 2 ステレオを選択します。\r\n\r\n終了(Alt+F4) \r\n終了します。\r\n";
		}
		if(helpKey == "help3")
		{
			helpText = "元に戻す(Ctrl + Z)\r\n最後に設定した項目を削除して元に戻します。\r\n連結読み込み\r\n音量調節、\r\n無音の挿入、\r\npanの変更、\r\n選択部分を削除、\r\nエコーを適応、\r\n録音、\r\nホワイトノイズを除去、\r\nを元に戻します。\r\nその他、ファイルの読み込みや、削除は元に戻しません。\r\n\r\nすべて選択(Ctrl+A) \r\nトラックをすべて選択します。\r\n\r\nトラックを削除(delete) \r\n選択されているトラックを削除します。\r\n【複数選択されている場合には、選択されているすべてを削除します】\r\n\r\nトラックの移動\r\nトラックを上へ移動(Ctrl+↑) トラックを上へ移動します。\r\nトラックを下へ移動(Ctrl+↓) トラックを下へ移動します。\r\n";
		}
		if(helpKey == "help4")
		{
		    helpText = "再生/停止(Ctrl+Space) \r\n再生と停止を行います。\r\n【複数選択されている場合には、同時に再生されます】\r\n\r\n初めから再生(Ctrl+Shift+Space) \r\n最初に戻って再生します。\r\n\r\n再生位置を記録(Ctrl+C) \r\n再生中に現在の再生位置をクリップボードに転送します。\r\n【「無音の挿入」や「指定位置を削除」などに使用できます】\r\n\r\n５秒進める(Ctrl+→) \r\n再生位置を５秒進めます。\r\n１５秒進める(Ctrl+Shift+→) 再生位置を１５秒進めます。\r\n５秒戻す(Ctrl+←) 再生位置を５秒戻し舞す。\r\n１５秒戻す(Ctrl+Shift+←) 再生位置を１５秒戻します。\r\n";
		}
		if(helpKey == "help5")
		{
		    helpText = "音量調節(Ctrl + V)\r\nトラックの音量を調整します。\r\n基準は１００です。\r\n５０で、半減。\r\n１が、一番小さくなります。\r\n２００で、２倍の音量。\r\n３００で、３倍の音量となります。\r\n";
		}
		if(helpKey == "help6")
		{
		    helpText = "無音を挿入(Ctrl + M)\r\nトラックの先頭や、末尾、途中にも無音を挿入することができます。\r\n挿入位置、先頭なら0.0。\r\n挿入時間、５秒なら、5.0となります。\r\n\r\n挿入位置を決めるには、トラックを再生し、Ctrl+Cキーで、押したタイミングの時間をクリップボードに取得できます。\r\nそれを、Ctrl+Vで、張り付けると便利です。\r\nまた、末尾に無音を追加する場合には、トラックを再生し、一番最後まで、移動し、Ctrl+Cキーで、再生時間をクリップボードに取得します。\r\n";
		}
		if(helpKey == "help7")
		{
		    helpText = "指定範囲を削除\r\n先頭を削除、指定した範囲を削除、末尾を削除があります。\r\n先頭を削除する場合には、トラックの頭から削除したい時間を入力します。\r\nトラックを再生し、ここまで削除したいという位置で、Ctrl+Cキーで、クリップボードに時間を記憶して、張り付けると便利です。\r\n指定した範囲を削除では、削除する開始位置と、削除する終わりの位置を入力します。\r\nトラックを再生し、開始位置と終わりの位置を、Ctrl+Cキーで取得し、エディターなどにメモしておいてそこから張り付けるとうまくいくと思います。\r\n末尾を削除する場合には、トラックを再生し、ここから後を削除したい位置で、Ctrl+Cキーで、クリップボードに再生時間を記憶すると便利です。\r\n";
		}
		if(helpKey == "help8")
		{
		    helpText = "panの変更(Ctrl + P)\r\npanを左右に振り分けます。\r\npanとは、音を左右のスピーカー（またはヘッドホン）どちらにどれだけ振り分けるかを決める操作です。\r\n０が左端、右からは音は出ません。\r\n５０が中央、真ん中から聞こえます。\r\n１００で、右端、左からは音が出ません。\r\n";
		}
		if(helpKey == "help9")
		{
		    helpText = "エコーを適応(Ctrl + E)\r\n遅延時間:1000で１秒です。\r\n遅延時間とは、最初に音が鳴ってから、次に音が鳴るまでの間。\r\n初期値は 200です。0.2秒。\r\n減衰率:0.0から1.0です。\r\n減衰率とは、エコー（残響）が時間とともにどれくらい小さくなっていくか（音量が減衰するか）を示す指標です。\r\n減衰率が大きい（1.0 に近い） → 残響が長く続く（ホールのような響き）\r\n減衰率が小さい（0.0 に近い） → すぐに音が消える（小さな部屋のような響き）\r\n初期値は 0.2です。\r\n";
		}
		if(helpKey == "help10")
		{
		    helpText = "録音(Ctrl + R)\r\nマイク録音をします。\r\n再生しながら録音  チェックなしをチェックにすると、選択されているトラックを再生しながら、マイク録音をすることができます。\r\nただし、再生しながら録音をすると、再生しているものがマイクに入ると思いますので、イヤホンやヘッドホンが必要になります。\r\n録音開始ボタンや停止ボタンで操作すると、スクリーンリーダーの音がマイクに入りますので、イヤホンやヘッドホンが必要になります。\r\nですので、Ctrl+Rで、録音開始、Ctrl+Sで録音停止のショートカットも使用できます。\r\n録音したファイルは、自動的にメイン画面のリストviewに表示されます。\r\n";
		}
		if(helpKey == "help11")
		{
		    helpText = "ホワイトノイズを除去\r\nマイク録音をしたときなど、シャーっというホワイトノイズが入ることがあります。\r\nホワイトノイズの除去を実行すると、ホワイトノイズが除去されて小さくなります。\r\n１回で、無理の場合には、２回すると、そこそこ除去することができると思います。\r\n";
		}
		if(helpKey == "help12")
		{
		    helpText = "Equalizer\r\n10バンドイコライザーです。\r\nEqualizer（イコライザー）とは、音の周波数（音の高さ）ごとの音量を調整する機能や装置のことです。簡単に言えば、「低音・中音・高音」のバランスを自分好みに変えることができます。\r\n低音（Bass）：ドラムやベースなどの「ドン」と響く音\r\n中音（Mid）：ボーカルや多くの楽器のメイン部分\r\n高音（Treble）：シンバルや弦の細かい音、シャリシャリした音\r\n１０項目に分かれています。低い周波数から、高い周波数まで。\r\nそれぞれ、-30から+30まで矢印キーで選択します。\r\n単位は、DB(デシベル)です。\r\n初期値は0です。\r\nあまりDBを上げたりすると音割れなどがしますので、注意してください。\r\n";
		}
		if(helpKey == "help13")
		{
		    helpText = "フェードイン/フェードアウト\r\nフェードインとは、指定した時間から、指定した秒数かけて、音量を上げていきます。\r\nフェードアウトとは、指定した時間から、指定した秒数かけて音量を小さくしていきます。\r\nフェードイン、フェードインフェードアウト同時適応、フェードアウトがあります。\r\n\r\nフェードインとフェードアウトでは、開始時間と、適応時間を入力します。\r\n開始時間は、選択されているトラックをCtrl+Spaceで、再生し、ここというところで、Ctrl+Cキーを押すと、その位置の時間が取得できます。\r\nctrl+Vキーで張り付けて使用すると便利です。\r\n前後に無駄な無音が入りますので、指定範囲を削除で削除します。\r\n\r\nフェードインフェードアウト同時適応では、フェードインの開始時間、フェードインする秒数、フェードアウトの開始時間、フェードアウトする秒数を指定します。\r\n時間・秒数は、３秒の場合、3 あるいは 3.0とします。\r\n";
		}
		if(helpKey == "help14")
		{
		    helpText = "フェードアウト\r\n開始時間と、適応時間を入力します。\r\n開始時間は、選択されているトラックをCtrl+Spaceで、再生し、ここというところで、Ctrl+Cキーを押すと、その位置の時間が取得できます。\r\nctrl+Vキーで張り付けて使用すると便利です。\r\n開始時間の位置から、適応時間の間に、徐々に音量を下げていきます。\r\n適応時間は、３秒なら3.0、５秒なら5.0と入力します。\r\n末尾をフェードアウトする場合には、末尾の時間から、適応時間分を引きます。\r\n前後に無駄な無音が入りますので、指定範囲を削除で削除します。\r\n";
		}
		if(helpKey == "help15")
		{
		    helpText = "スピード調整\r\n再生スピードを変更します。\r\n0.5から、2.0までです。\r\n0.5で、半分、1.0でそのまま、2.0で、２倍速になります。\r\nもっと、早くしたい場合には、もう一度スピード変更をします。\r\npitch(音の高さ)は変更されません。\r\n";
		}
		if(helpKey == "help16")
		{
		    helpText = "pitchの変更\r\n音程を上下します。\r\n-12から12までです。\r\n1で、半音、2で、１音になります。\r\n-1で、半音下げ、2で、１音下げになります。\r\n-12～12の範囲にします。\r\n数字の大きいほど、再生の音が不安定になります。\r\n音声のスピードは変更されません。\r\n";
		}
		if(helpKey == "help17")
		{
		    helpText = "chorusなどeffectを適応\r\n5個のエフェクトが選択できます。\r\nChorus（コーラス） は、「同じ音を少しずつずらして重ねる」ことで、音を厚く・広がりのあるものにするエフェクトです。\r\nReverb（リバーブ） とは、音が壁や床に反射して何度も跳ね返って聞こえる「残響」のことです。\r\nEcho（エコー） は、音が一定の間隔で繰り返されて聞こえる効果です。山や谷で「ヤッホー」と叫ぶと「ヤッホー…ホー…ホー」と返ってくる、あの現象を再現します。\r\n\r\n設定項目：\r\n入力ゲイン（Input Gain）：エフェクトに入る前の音の音量（レベル）を調整する値です。\r\n効果：値を上げるとエフェクトのかかり方が強くなる。値を下げるとエフェクトの効果が弱くなる（入力自体が小さいため）。\r\n出力ゲイン（Output Gain）：エフェクトがかかった音の最終的な音量を調整する値。\r\n効果：値を下げると、エフェクト音の音量が控えめになる。値を上げると、エフェクト音が前面に出てくる。\r\nディレイ（Delay）［単位：ms（ミリ秒）］：元の音から何ミリ秒遅れて反射音やコピー音を出すかの時間。\r\n効果：短いディレイ（例：20〜50ms）→ ChorusやFlangerのような揺れ・厚み。中〜長いディレイ（例：500〜2000ms）→ Echo（やまびこ）やReverb（反響）。\r\nディケイ（Decay）［範囲：0.0〜1.0］：繰り返しの音がどれくらいの速さで減衰（音量が小さくなる）していくか。\r\n効果：値が大きい（例：0.8） → 反射音がなかなか消えない＝長い残響。値が小さい（例：0.2） → すぐ音が消える＝短い余韻。\r\n\r\nLowpass（ローパス） は、低い周波数（低音）だけを通して、高い周波数（高音）をカットするフィルターです。\r\nHighpass（ハイパス） は、高い周波数（高音）だけを通して、低い周波数（低温）をカットするフィルターです。\r\n\r\n設定項目：カットオフ周波数 (Hz)\r\n1000 1000HZ以上をカットして低温部分だけにする。\r\n3000 3000HZ以下をカットして、高音だけにする。\r\n";
		}
		if(helpKey == "help18")
		{
		    helpText = "音声effectを適応\r\n以下のeffectを同時に適応できます。\r\nピッチ倍率 (例: 1.2)\r\nスピード倍率 (例: 1.0)\r\n音量倍率 (例: 1.0)\r\nハイパスカットHz (例: 300) \r\nローパスカットHz (例: 3000) \r\nリバーブ (aecho)  チェックなし\r\n逆再生  チェックなし\r\nノーマライズ  チェックなし\r\nいろいろ試してください。\r\n";
		}
		if(helpKey == "help19")
		{
		    helpText = "noise gateを適応\r\nNoise Gate（ノイズゲート）は、小さすぎる音（主にノイズ）をカットするエフェクトです。\r\n指定した音量よりも小さい音は完全にミュート（無音）にします。\r\nどんなとき使う？\r\nマイクの「サーッ」というノイズや部屋の雑音を消したいとき\r\n ギターの弾いていない時のジーッというノイズをカットしたいとき\r\n 静かなパートで不要な背景音をなくしたいとき\r\n\r\n パラメータ        説明\r\n threshold  無音判定のしきい値（0.0～1.0）\r\n range      ゲート動作の音量差（0.0～1.0）\r\n attack     音が大きくなったときにゲートを開く時間（秒）\r\n release    音が小さくなったときにゲートを閉じる時間（秒）\r\n ratio      ノイズレベルの圧縮比率（1以上の数値）\r\n";
		}
		if(helpKey == "help20")
		{
		    helpText = "コンプレッサー・リミッターを適応\r\nコンプレッサー（Compressor）とは\r\n小さい音はそのまま、大きい音だけを圧縮して音量差を抑えるエフェクトです。\r\n音を「一定の範囲にまとめる」ことで、聞き取りやすく、まとまりのある音にします。\r\n主に 声や楽器の音量のバラつきを抑える** ために使います。\r\nリミッター（Limiter）とは\r\n設定した音量を絶対に超えないように制限するエフェクトです。\r\n瞬間的に音が大きくなっても、それ以上には上がらないようにします。\r\n主に 音割れ（クリッピング）を防ぐ 目的で使います。\r\n\r\nパラメータの説明\r\nコンプレッサー閾値（Threshold）\r\n範囲:** `-60 ～ 0`（dB）\r\n  入力音がこの値を超えた場合にコンプレッサーが作動します。値が低いほど、より広い音域が圧縮対象になります。\r\n\r\n圧縮比率（Ratio）\r\n範囲:1 ～ 20\r\n  閾値を超えた音をどれくらいの比率で圧縮するか（例: 4:1なら、4dB超えた音が1dBに）。1は圧縮なし。\r\n\r\nアタックタイム（Attack Time）\r\n範囲:0 ～ 1000（ミリ秒）\r\n  音が閾値を超えてからコンプレッサーが効き始めるまでの時間。短くすると即応、長くすると緩やか。\r\n\r\nリリースタイム（Release Time）\r\n範囲:0 ～ 5000（ミリ秒）\r\n  入力音が閾値を下回った後、コンプレッサーが効果を解除するまでの時間。短いとすぐ戻る、長いと自然。\r\n\r\nメイクアップゲイン（Makeup Gain）\r\n\r\n範囲:0 ～ 24（dB）\r\n  圧縮により下がった音量を補正するためのゲイン。出力レベルを補って聞きやすくします。\r\n\r\nリミッター閾値（Limiter Threshold）\r\n範囲:-20 ～ 0（dBFS）\r\n  絶対に超えてはならない音量の上限。これを超えると即座に強制的に音量を抑えます（クリップ防止）。\r\n";
		}
		if(helpKey == "help21")
		{
		    helpText = "リストーション/オーバードライブ\r\n「リストーション」と「オーバードライブ」について。\r\n\r\n---\r\n\r\n■ リストーション（Distortion）\r\nリストーションは、ギターや音声などの音を強く歪ませるエフェクトです。\r\n音の波形を大きくクリッピング（切り詰め）することで、激しくザラついた音になります。\r\nハードロックやメタルなど、攻撃的な音楽ジャンルでよく使われます。\r\n\r\nパラメータ：\r\nディストーションの強さ（bits：小さいほど強い）: (4～16)  8 \r\n原音とのミックス比率（0.0～1.0）:  1.0 \r\nエフェクトの種類（mode）:  log / lin \r\n";
		}
		if(helpKey == "help22")
		{
		    helpText = "無音部分を削除\r\n先頭と末尾の無音部分を削除します。\r\n「無音部分」とは、人の耳で聞こえないほどの小さい音量（通常 -50dB 以下）が一定時間続く部分のことです。このコードでは、無音の基準となる「音量の閾値（dB）」と「無音とみなす秒数（秒）」を手動で設定できます。\r\n\r\n各パラメータ\r\n開始閾値（dB）   startThresholdBox  -100 ～ 0     音声の先頭から無音と判定するための音量のしきい値。\r\nたとえば -50dB は、かなり小さな音まで無音と判定します。 \r\n\r\n停止閾値（dB）   stopThresholdBox   -100 ～ 0     音声の末尾から無音と判定するための音量のしきい値。\r\nこちらも -50dB などに設定すると微細な音も無音とみなされます。  \r\n\r\n開始無音時間（秒）  startSilenceBox    0.01 ～ 10 秒  音声の先頭側で、指定した dB 以下の音がこの時間以上続いたら、無音と判定してカットします。                 \r\n\r\n停止無音時間（秒）  stopSilenceBox     0.01 ～ 10 秒  音声の末尾側で、指定した dB 以下の音がこの時間以上続いたら、無音と判定してカットします。                 \r\n\r\n途中に無音に近い部分があると、そこから末尾までが削除されてしまうことがあります。\r\n停止閾値を、 -60 とか、 -70にすればうまくいくかもしれません。\r\n";
		}
		if(helpKey == "help23")
		{
		    helpText = "ボイスチェンジャーを適応\r\n簡易なvoiceチェンジャーです。\r\n\r\n変換タイプにいくつかの項目がありますので、選択して、実行してください。\r\n最後の（custom）のみ、ピッチを入力するボックスが開きますので、-12 ～12程度を入力してください。\r\n";
		}
		if(helpKey == "help24")
		{
		    helpText = "pitch補正(AutoTune)\r\nピッチ補正（pitch補正）とは、\r\n音声や歌の音程（ピッチ）を正しい高さに調整する処理のことです。\r\n### 簡単に言うと…\r\n歌や声の音程が少しズレていた場合に、それを正しい音に直す作業です。\r\n\r\nパラメータはありません。\r\n";
		}
		if(helpKey == "help25")
		{
		    helpText = "stereo/monaural変換\r\nファイルを、stereoとmonauralに変換します。\r\nstereoかmonauralを選択して実行してください。\r\n";
		}
		// The empty string stays in place when the key is unknown or null, so this assignment
		// always runs and the box never keeps earlier text.
		txtHelp.Text = helpText;
		// Moving the caret to position 0 and scrolling to it makes the view start at the first
		// line of the help rather than wherever the caret was left.
		txtHelp.SelectionStart = 0;
		txtHelp.ScrollToCaret();
	}
	private void BtnOk_Click(object sender, EventArgs e)
	{
	}

	/// <summary>
	/// Close alone disposes a form opened with Show but not one opened with ShowDialog; the Dispose
	/// call releases the form's resources in both cases.
	/// </summary>
	private void BtnCancel_Click(object sender, EventArgs e)
	{
		this.Close();
		this.Dispose();
	}
}
/// <summary>
/// Volume dialog. The typed value is passed as text to an external tool for every selected track,
/// and the form itself does no parsing or range check.
/// </summary>
public class VoiceAdjust : Form
{
	Label lblPrompt;
	TextBox txtInput;
	Button btnOk;
	Button btnCancel;
	public VoiceAdjust()
	{
		this.Text = "音量変更";
		this.Size = new System.Drawing.Size(350, 200);
		this.StartPosition = FormStartPosition.CenterScreen;
		// The label says 50 halves the volume, 100 keeps it unchanged and 200 doubles it.
		lblPrompt = new Label() { Text = "ボリューム変更:５０で半分、１００で元の音量、２００で２倍", Location = new System.Drawing.Point(20, 20), AutoSize = true };
		txtInput = new TextBox() { Location = new System.Drawing.Point(80, 18), Width = 200 };
		// The default of 100 means the original volume. Clicking Run without editing therefore
		// passes "100".
		txtInput.Text = "100";

		btnOk = new Button() { Text = "実行", Location = new System.Drawing.Point(80, 60), Size = new System.Drawing.Size(80, 30) };
		btnOk.Click += BtnOk_Click;
		btnCancel = new Button() { Text = "キャンセル", Location = new System.Drawing.Point(200, 60), Size = new System.Drawing.Size(80, 30) };
		btnCancel.Click += BtnCancel_Click;

		this.Controls.Add(lblPrompt);
		this.Controls.Add(txtInput);
		this.Controls.Add(btnOk);
		this.Controls.Add(btnCancel);
	}

	/// <summary>
	/// async void handler. Each await returns control to the UI thread, so the form stays
	/// responsive while the backup and the per-track processing run on worker threads.
	/// </summary>
	private async void BtnOk_Click(object sender, EventArgs e)
	{
		// Disabling every control stops a second click from starting an overlapping run while the
		// awaits let messages through. The controls are not re-enabled, because the handler ends
		// by closing the form.
		foreach (Control control in this.Controls)
		{
			control.Enabled = false;
		}

		// This is awaited before any track is processed, so the copy of SetData.tmpPath into
		// SetData.tmpBack is complete before voiceAdjust.exe changes anything. The caption passed
		// to addText uses the usual menu conventions: "&" marks the access key, and a tab
		// separates the shortcut text.
		await Task.Run(() =>
		{
			method1.CopyFolderWithSequentialName(SetData.tmpPath, SetData.tmpBack);
			method1.addText("音量調節を元に戻す(&U)\tCtrl + Z");
		});

		// Read after the backup step. If the list is empty, the loop does nothing, but the backup
		// and addText call have already happened and the form still closes.
		var selectedTracks = SetData.SelectList;

		foreach (var selectFile in selectedTracks)
		{
			// Copies the loop value into a local variable that the lambda captures for the worker
			// thread.
			var targetWav = selectFile;
			// Awaiting inside the loop runs the tool for one track at a time, in the order of
			// SetData.SelectList. The next track starts only after the previous Task.Run finishes.
			await Task.Run(() =>
			{
				// Builds two quoted arguments: the track path and the typed value. Embedded quotes
				// are removed so the value cannot end its own quoting early. Trailing backslashes
				// are trimmed because, under the usual Windows argument parsing, a backslash just
				// before the closing quote would escape that quote. Example: the input 150\ with
				// track C:\a.wav becomes "C:\a.wav" "150".
				Execute.process(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tools", "voiceAdjust.exe"), "\"" + targetWav + "\" \"" + this.txtInput.Text.Replace("\"", "").TrimEnd('\\') + "\"", 0, 1);
			});
		}

		// Reached only after every selected track has been processed. An exception from an awaited
		// task would skip this line and leave the controls disabled.
		this.Close();
	}

	/// <summary>
	/// As in EditForm, Dispose follows Close so the form is released whether it was opened with
	/// Show or ShowDialog.
	/// </summary>
	private void BtnCancel_Click(object sender, EventArgs e)
	{
		this.Close();
		this.Dispose();
	}
}
