/*
 * Shows a row of CharacterStrokes cells, one per character of a piece of Chinese text, and lets
 * the user edit, navigate, read aloud and save them. Plain text gets its pinyin by cutting it into
 * words with the Jieba segmenter and looking those words up in a SQLite phrase table. Saved state
 * round-trips as a JSON SaveCharacterInfo. Each cell reports editing actions through its
 * MultiInput event, and Character_MultiInput turns them into inserts, deletes, cursor moves and
 * selection across cells, capped by MaxLength. Reading aloud caches one downloaded audio file per
 * phoneme and queues it on the shared HanziManager player, falling back to the speech synthesizer
 * when a download fails. The IBaseAtom members let a host place, hit-test, resize and clone the
 * control on a Canvas.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RG.WPF.Chinese.Model;
using System.Linq;
using System.Collections.Specialized;
using RG.WPF.Toolkit;
using RG.WPF.Toolkit.Controls;
using RG.WPF.Toolkit.Controls.Helper;
using System.Windows.Controls.Primitives;
using Com.Zenvelin.Plugin;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Com.Zenvelin.Constant;
using System.Collections.Generic;
using System.Windows.Threading;
using Newtonsoft.Json;
using RG.WPF.Toolkit.Actions;
using JiebaNet.Segmenter;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using System.Net;
using Com.Zenvelin.Utils;
using RG.WPF.Toolkit.Model;
using System.Speech.Synthesis;
using System.Media;
using System.Runtime.InteropServices;
using RG.WPF.Chinese.BLL;
using Com.Zenvelin.SQLite.Bll;
using Com.Zenvelin.SQLite.Model;
using log4net;
using Path = System.IO.Path;
using Constants = Com.Zenvelin.Constant.Constants;

namespace RG.WPF.Chinese.Controls
{
    /// <summary>
    /// Names CharacterStrokes as the target of ItemContainerStyle, the same type that
    /// GetContainerForItemOverride creates.
    /// </summary>
    [StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(CharacterStrokes))]
    public class CharactersControl : ItemsControl, IBaseAtom, IDisposable
    {
        /// <summary>
        /// Set either from the template in Init or from outside through InitButton;
        /// ChangSpeekVisibility and OnCharacterModeChanged show or hide it only when it is not
        /// null.
        /// </summary>
        StylusPlugInButton addBtn;
        /// <summary>
        /// Template part that GenElementBitmap renders; it stays null until Init has run.
        /// </summary>
        Grid imageGird;
        StylusPlugInButton speekBtn;
        /// <summary>
        /// The cancellation source for the current playback. CanclePlayAudio swaps in a new one,
        /// and PlayAudio reads its token, so CanclePlayAudio must run first.
        /// </summary>
        CancellationTokenSource tokenSource;
        /// <summary>
        /// Pointer position at the last left-button press, compared with the release position in
        /// OnPreviewMouseUp to detect a click.
        /// </summary>
        Point pressPoint;

        private readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// True once any cell holds a character. The constructor sets it, and so does
        /// Element_CharacterChanged.
        /// </summary>
        public static readonly DependencyProperty HasTextProperty =
            DependencyProperty.Register("HasText", typeof(bool), typeof(CharactersControl),
                new PropertyMetadata(false, OnHasTextChanged));

        /// <summary>
        /// Visibility of the read-all button. ChangSpeekVisibility sets it from CanSpeekVisibility
        /// after a short delay.
        /// </summary>
        public static readonly DependencyProperty SpeekVisibilityProperty =
           DependencyProperty.Register("SpeekVisibility", typeof(Visibility), typeof(CharactersControl),
               new PropertyMetadata(Visibility.Hidden, OnSpeekChanged));

        /// <summary>
        /// Opened whenever Mode becomes Default (see OnCharacterModeChanged) and closed when the
        /// control unloads.
        /// </summary>
        public static readonly DependencyProperty IsPopupOpenProperty =
           DependencyProperty.Register("IsPopupOpen", typeof(bool), typeof(CharactersControl),
               new PropertyMetadata(false));

        /// <summary>
        /// Upper bound on the number of cells for insertion and for the add button. The
        /// notification in RaiseGreaterThanMaximumLength has its own fixed text that does not read
        /// this value.
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty =
           DependencyProperty.Register("MaxLength", typeof(int), typeof(CharactersControl),
               new PropertyMetadata(7));

        /// <summary>
        /// Path of the SQLite file. Each change rebuilds the database objects in OnDbAddressChanged
        /// and hands them to every cell.
        /// </summary>
        public static readonly DependencyProperty DbAddressProperty =
          DependencyProperty.Register("DbAddress", typeof(string), typeof(CharactersControl),
              new PropertyMetadata(string.Empty, OnDbAddressChanged));

        /// <summary>
        /// The parameterless constructor assigns all four commands, so a template can bind to them
        /// without setting them first.
        /// </summary>
        public static readonly DependencyProperty SpeekCommandProperty =
            DependencyProperty.Register("SpeekCommand", typeof(ICommand), typeof(CharactersControl),
                new PropertyMetadata(null));

        public static readonly DependencyProperty CancelCommandProperty =
            DependencyProperty.Register("CancelCommand", typeof(ICommand), typeof(CharactersControl),
                new PropertyMetadata(null));

        public static readonly DependencyProperty InsertCommandProperty =
            DependencyProperty.Register("InsertCommand", typeof(ICommand), typeof(CharactersControl),
                new PropertyMetadata(null));

        public static readonly DependencyProperty AddCommandProperty = DependencyProperty.Register("AddCommand", typeof(ICommand), typeof(CharactersControl),
                new PropertyMetadata(null));

        /// <summary>
        /// Changing Mode pushes the new value to every cell through OnCharacterModeChanged.
        /// </summary>
        public static readonly DependencyProperty ModeProperty =
             DependencyProperty.Register("Mode", typeof(CharacterMode), typeof(CharactersControl),
                 new PropertyMetadata(CharacterMode.Default, OnCharacterModeChanged));

        /// <summary>
        /// These bubbling events are raised with the control itself as the source; hosts subscribe
        /// through the CLR event wrappers near the end of the class.
        /// </summary>
        public static readonly RoutedEvent InsertClickEvent =
            EventManager.RegisterRoutedEvent("InsertClick", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventHandler>), typeof(CharactersControl));

        public static readonly RoutedEvent CancelClickEvent =
            EventManager.RegisterRoutedEvent("CancelClick", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventHandler>), typeof(CharactersControl));

        public static readonly RoutedEvent SpeechClickEvent =
            EventManager.RegisterRoutedEvent("SpeechClick", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventHandler>), typeof(CharactersControl));

        public static readonly RoutedEvent TextGotFocusEvent =
            EventManager.RegisterRoutedEvent("TextGotFocus", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventHandler>), typeof(CharactersControl));

        public static readonly RoutedEvent TextLostFocusEvent =
            EventManager.RegisterRoutedEvent("TextLostFocus", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventHandler>), typeof(CharactersControl));

        public static readonly RoutedEvent TextChangedEvent =
            EventManager.RegisterRoutedEvent("TextChanged", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventHandler>), typeof(CharactersControl));

        /// <summary>
        /// Runs once per AppDomain, before the first instance is created.
        /// </summary>
        static CharactersControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CharactersControl), new FrameworkPropertyMetadata(typeof(CharactersControl)));

            // Makes JiebaNet assemblies load from the application's libs folder; see
            // CurrentDomain_AssemblyResolve.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            //预热结巴分词库，避免延迟
            Task.Run(() =>
            {
                // The segmenter and its result are thrown away. The call only forces loading on a
                // thread-pool thread instead of at the first real Cut.
                JiebaSegmenter segmenter = new JiebaSegmenter();
                segmenter.Cut("");
            });
        }


        /// <summary>
        /// Restore constructor. It chains to the parameterless constructor, which already adds one
        /// blank cell and a new Id, and then replaces that content with the saved JSON or the plain
        /// text.
        /// </summary>
        public CharactersControl(string character, CharacterMode mode = CharacterMode.Show, bool json = true) : this()
        {
            try
            {
                // Set before the cells are built, so the json path and the plain-text path both
                // create cells in this mode.
                Mode = mode;
                //json为true时按保存的字符信息json解析
                if (json)
                {
                    InitCharacters(character, mode);
                }
                else
                {
                    SetText(character, mode);
                }

                // Correct even on the plain-text path: the async InitCharacters adds its cells
                // before its first await, so Text is filled by the time this runs.
                HasText = !string.IsNullOrEmpty(Text);

                ChangSpeekVisibility();
            }
            catch (Exception ex)
            {
                // A bad JSON string or a failed lookup is only logged; the control keeps whatever
                // cells existed before the failure.
                log.Error(ex);
            }
        }


        /// <summary>
        /// Replaces the content with new text. An input equal to the current Text changes nothing.
        /// Unlike the constructor, json defaults to false here, so a caller passing saved JSON must
        /// ask for it.
        /// </summary>
        public void SetText(string character, CharacterMode mode = CharacterMode.Show, bool json = false)
        {
            if (Text == character)
            {
                return;
            }
            // Only the plain-text path depends on this clear; the json path clears again inside
            // InitCharacters once the saved list proves non-empty.
            Items.Clear();
            if (string.IsNullOrEmpty(character))
            {
                // Empty input still leaves one blank cell, so there is always a cell to type into.
                var item = new CharacterStrokes();
                item.Character = character;
                item.Mode = mode;
                item.ApplyTemplate();
                Items.Add(item);
                return;
            }
            //json为true时按保存的字符信息json解析
            if (json)
            {
                InitCharacters(character, mode);
                return;
            }
            // The mode argument is not passed on this path; the new cells take the control's
            // current Mode.
            InitCharacters(character);
        }

        /// <summary>
        /// 初始化没有拼音的情况下设置值，通过分词获取拼音
        /// </summary>
        /// <param name="character"></param>
        private async void InitCharacters(string character)
        {
            // Builds the cells synchronously, then fills in pinyin after the asynchronous lookup;
            // exceptions from the async void are caught here because nothing awaits this method.
            try
            {
                // One cell per UTF-16 char, so a character outside the Basic Multilingual Plane
                // becomes two cells.
                var characters = character.ToCharArray().ToList();
                for (int i = 0; i < character.Length; i++)
                {
                    var item = new CharacterStrokes();
                    item.Character = characters[i].ToString();
                    item.ApplyTemplate();
                    Items.Add(item);
                    // Mode is assigned after the cell is in Items, the same order Add uses.
                    item.Mode = Mode;
                }


                // The continuation resumes on the UI thread through the captured WPF context.
                // Pinyin is applied only when one entry exists per cell: "你好" yields two entries
                // for two cells and is applied; any other count leaves every cell without pinyin.
                var pinyins = await GetPinyin(character);
                if (pinyins != null && pinyins.Count == Items.Count)
                {
                    for (int i = 0; i < Items.Count; i++)
                    {
                        if (Items[i] is CharacterStrokes cell)
                        {
                            cell.Pinyin = pinyins[i].Pinyin;
                            cell.UpdatePinyin();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only the stack trace is logged, not the message.
                log.Error(e.StackTrace);
            }
        }

        /// <summary>
        /// 通过分词获取每个词组中每个单字对应的拼音
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private async Task<List<PinyinExact>> GetPinyin(string input)
        {
            // Returns null if the segmenter gives nothing or any step throws. That includes a
            // missing database, because bllChinesePhrases is then null and the call below throws.
            List<Phrases> result = null;
            List<PinyinExact> exacts = null;
            try
            {
                // Cuts the input into words; the phrase table is searched by these words in the
                // "Phrase" column.
                var cutResut = new JiebaSegmenter().Cut(input);
                if (cutResut == null)
                {
                    log.Info($"GetPinyin cut is null");
                    return exacts;
                }

                // HanziManager.IsPPT selects a synchronous query instead of the async one; both
                // return the matching phrase rows.
                if (HanziManager.IsPPT)
                {
                    result = bllChinesePhrases.FindAll("Phrase", cutResut.ToArray());
                }
                else
                {
                    result = await bllChinesePhrases.FindAllAsync("Phrase", cutResut.ToArray());
                }

                // Maps the words and matched phrases to per-character pinyin entries, which
                // InitCharacters pairs with cells by index.
                exacts = BLLChinesePhrases.ExtractPinyinExact(cutResut.ToList(), result);
            }
            catch (Exception e)
            {
                log.Error(e.StackTrace);
            }
            return exacts;
        }

        /// <summary>
        /// 按保存的字符信息json初始化
        /// </summary>
        /// <param name="character"></param>
        /// <param name="mode"></param>
        private void InitCharacters(string character, CharacterMode mode)
        {
            // Mode is updated even when the string is empty and the method returns early.
            Mode = mode;
            if (string.IsNullOrEmpty(character))
            {
                return;
            }
            // The parsed object is kept in the shared info field, so a later
            // CreateElementScreenshot or GenElementBitmap updates this same object.
            info = JsonConvert.DeserializeObject<SaveCharacterInfo>(character);
            Id = info.Id;
            var characterInfos = info.Characters;
            // An empty saved list keeps the current cells, such as the blank cell from the
            // parameterless constructor.
            if (characterInfos == null || characterInfos.Count == 0)
            {
                return;
            }
            Items.Clear();
            for (int i = 0; i < characterInfos.Count; i++)
            {
                if (characterInfos[i] == null)
                {
                    // A null entry becomes a blank cell, which keeps the positions of later
                    // characters.
                    Add(this, Mode);
                }
                else
                {
                    Add(this, Mode, characterInfos[i].SelectedPinyin, characterInfos[i].Character, characterInfos[i]);
                }
            }
        }


        /// <summary>
        /// Folder of the entry assembly, worked out once and cached in locationPath; the setter
        /// replaces the cached value.
        /// </summary>
        public string LocalFolder
        {
            get
            {
                if (string.IsNullOrEmpty(locationPath))
                {
                    try
                    {
                        locationPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                        // Frame 1 is the method that called this getter; its assembly's location
                        // is used instead.
                        var type = new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().ReflectedType;
                        locationPath = Assembly.GetAssembly(type).Location;
                    }

                    if (!string.IsNullOrEmpty(locationPath))
                    {
                        //mainwindow可以取到String，BoardWindow返回的却是文件，还是需要转
                        if (!Directory.Exists(locationPath))
                        {
                            locationPath = Path.GetDirectoryName(locationPath);
                        }
                    }
                }
                return locationPath;
            }
            set { locationPath = value; }
        }
        private string locationPath;

        /// <summary>
        /// Both are null while DbAddress points to no existing file; AttachHandlers and
        /// OnDbAddressChanged pass whatever they hold to the cells.
        /// </summary>
        private BLLChineseCharacter bllChineseCharacter;
        private BLLChinesePhrases bllChinesePhrases;
        /// <summary>
        /// Stays null if InitSpeech fails; the playback code calls it only through ?..
        /// </summary>
        SpeechSynthesizer speech;

        /// <summary>
        /// Order matters: DbAddress is set before the first cell is added, so the database objects
        /// exist by the time AttachHandlers copies them into cells, and Id exists before anything
        /// is saved under it.
        /// </summary>
        public CharactersControl()
        {
            InitSpeech();

            Loaded += CharacterControl_Loaded;
            Unloaded += CharacterControl_Unloaded;
            // Each command wraps a private method; a template can bind to them in place of the
            // button handlers set up in Init.
            SpeekCommand = new SimpleCommand(null, x => SpeechAll());
            InsertCommand = new SimpleCommand(null, x => Insert());
            CancelCommand = new SimpleCommand(null, x => Cancel());
            AddCommand = new SimpleCommand(null, x =>
            {
                //点击输入框执行的命令
                Add(this, CharacterMode.TextInput);
                RaiseEvent(new RoutedEventArgs(TextChangedEvent, this));
            });
            // Uses Constants.LocalFolder, not this class's LocalFolder property.
            DbAddress = System.IO.Path.Combine(Constants.LocalFolder, "ChineseCharactersLite.db");
            Id = Guid.NewGuid().ToString();
            // The starting blank cell; the restore constructor and SetText replace it.
            Add(this, Mode);
        }

        /// <summary>
        /// Any failure, such as a missing speech engine, is logged and leaves speech null or partly
        /// configured.
        /// </summary>
        private void InitSpeech()
        {
            try
            {
                //设置语音引擎对象
                speech = new SpeechSynthesizer();
                //设置音量
                speech.Volume = 100;
                //设置播放语速
                speech.Rate = -3;
                //选择一个中文声音合成器
                speech.SelectVoiceByHints(VoiceGender.Female, VoiceAge.Child);
                // A voice installed under one exact name overrides the gender and age hints chosen
                // above.
                foreach (var voice in speech.GetInstalledVoices())
                {
                    if (voice.VoiceInfo.Name.Equals("Microsoft Huihui Desktop"))
                    {
                        speech.SelectVoice("Microsoft Huihui Desktop");
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(e.StackTrace);
            }

        }


        /// <summary>
        /// Builds one cell and appends it to the given control, which need not be this one: Clone
        /// passes the new control. Empty pinyin, character or a null info are skipped, so the cell
        /// keeps its defaults. The template is applied before the cell joins Items, and Mode is set
        /// after.
        /// </summary>
        private CharacterStrokes Add(CharactersControl control, CharacterMode mode, string pinyin = "", string character = "", CharacterInfo characterInfo = null)
        {
            var item = new CharacterStrokes();
            if (!string.IsNullOrEmpty(pinyin))
            {
                item.Pinyin = pinyin;
            }

            if (!string.IsNullOrEmpty(character))
            {
                item.Character = character;
            }

            if (characterInfo != null)
            {
                item.CharacterInfo = characterInfo;
            }

            item.ApplyTemplate();
            control.Items.Add(item);
            item.Mode = mode;
            return item;
        }

        void CharacterControl_Loaded(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Unloading closes the popup, so a reloaded control does not reopen it.
        /// </summary>
        void CharacterControl_Unloaded(object sender, EventArgs e)
        {
            IsPopupOpen = false;
        }

        void Cancel()
        {
            this.RaiseEvent(new RoutedEventArgs(CancelClickEvent, this));
        }

        void Insert()
        {
            this.RaiseEvent(new RoutedEventArgs(InsertClickEvent, this));
        }

        void SpeechBubble()
        {
            this.RaiseEvent(new RoutedEventArgs(SpeechClickEvent, this));
        }

        /// <summary>
        /// Reads the whole text. Cells with no phoneme, such as blank cells, are skipped; the
        /// playback before is cancelled first, which also gives PlayAudio a new token.
        /// </summary>
        private void SpeechAll()
        {
            SpeechBubble();

            CanclePlayAudio();



            List<ReadModel> phonemes = new List<ReadModel>();
            foreach (CharacterStrokes item in Items)
            {
                string phoneme = item.GetPhoneme();
                if (string.IsNullOrEmpty(phoneme)) continue;

                phonemes.Add(new ReadModel() { Character = item.Character, Phoneme = phoneme });
            }

            PlayAudio(phonemes);
        }

        /// <summary>
        /// Cancels the previous playback task and replaces the source, so the next PlayAudio gets a
        /// token that is not cancelled. A running task sees the cancellation only at its one
        /// ThrowIfCancellationRequested check, before the download loop.
        /// </summary>
        private void CanclePlayAudio()
        {
            if (tokenSource != null)
            {
                tokenSource.Cancel();
                tokenSource.Dispose();
                tokenSource = new CancellationTokenSource();
            }
            else
            {
                tokenSource = new CancellationTokenSource();
            }
            if (speech?.State == SynthesizerState.Speaking)
            {
                speech?.SpeakAsyncCancelAll();
            }
        }

        /// <summary>
        /// Expects tokenSource to be set, which SpeechAll and the Speech case ensure by calling
        /// CanclePlayAudio first. A muted system only shows a notice and playback still goes ahead.
        /// </summary>
        private void PlayAudio(List<ReadModel> phonemes)
        {
            if (SystemVolumeOper.IsMuted())
            {
                NotificationManager.ShowSystemMuted("");
            }

            CancellationToken cancellationToken = tokenSource.Token;
            Task.Run(() =>
            {

                // MediaPlayer belongs to the UI thread, so it is stopped or created there; the
                // queue is emptied so old files are not played.
                this.Dispatcher.Invoke(() =>
                {
                    if (HanziManager.MediaPlayer != null)
                    {
                        HanziManager.MediaPlayer.Stop();
                        HanziManager.PlayList.Clear();
                    }
                    else
                    {
                        HanziManager.MediaPlayer = new MediaPlayer();
                    }
                });

                try
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                    cancellationToken.ThrowIfCancellationRequested();
                    foreach (var phonemeStr in phonemes)
                    {
                        // Spaces and every '5' character are removed, so a phoneme "a b5" becomes
                        // "ab". The result is used both as the query word and as the key for the
                        // cache file name.
                        var phoneme = phonemeStr.Phoneme.Replace(" ", "").Replace("5", "");
                        var url = Constants.BaseUrl + "/service-file/piny/d?word=" + phoneme;
                        // A file already in the temp folder is reused without a download, so each
                        // phoneme is fetched at most once while the file remains.
                        var savePath = Constants.TempFolder + EncryptString(phoneme) + ".wav";
                        if (!File.Exists(savePath))
                        {
                            DownloadFile(url, savePath);
                        }
                        HanziManager.PlayList.Enqueue(savePath);
                    }
                }
                catch (Exception exc)
                {
                    // Only exception types checked below change the flow; any other error is
                    // logged and the code goes on to play whatever is already queued.
                    log.Error(exc.Message);
                    if (exc is WebException)
                    {
                        // Any WebException, including a failed Content-Type check or the network
                        // flag, switches to local speech: each character is wrapped in an SSML
                        // phoneme element using the SAPI alphabet and the unmodified phoneme.
                        PromptBuilder pb = new PromptBuilder();
                        foreach (ReadModel phoneme in phonemes)
                        {
                            string type = phoneme.Phoneme;
                            pb.AppendSsmlMarkup($"<phoneme alphabet=\"sapi\" ph=\"{type}\">{phoneme.Character}</phoneme>");
                        }
                        speech?.SpeakAsync(pb);
                        return;
                    }
                    else if (exc is OperationCanceledException)
                    {
                        // Cancellation stops the shared player, and nothing is queued for playing.
                        HanziManager.MediaPlayer.Stop();
                        return;
                    }
                }

                // Only the first queued file is opened and played here; the rest stay in
                // HanziManager.PlayList.
                this.Dispatcher.Invoke(() =>
                {
                    HanziManager.MediaPlayer.Open(new Uri(HanziManager.PlayList.Dequeue()));
                    HanziManager.MediaPlayer.Play();
                });
            }, cancellationToken);
        }

        /// <summary>
        /// Same contract as DownloadFile but through WebClient: the global network flag or a
        /// response type other than "audio/mpeg" ends in a WebException, and a rejected file is
        /// deleted.
        /// </summary>
        private void DownloadByWebClient(string url, string savePath)
        {
            if (GlobalNotifyProperty.NetError)
            {
                throw new WebException("网络异常");
            }

            using (WebClient webClient = new WebClient())
            {
                webClient.DownloadFile(url, savePath);
                if (webClient.ResponseHeaders["Content-Type"] != "audio/mpeg")
                {
                    if (File.Exists(savePath))
                    {
                        File.Delete(savePath);
                    }

                    throw new WebException("下载文件失败");
                }
            }
        }


        /// <summary>
        /// 下载文件
        /// </summary>
        public void DownloadFile(string url, string savePath)
        {
            if (GlobalNotifyProperty.NetError)
            {
                throw new WebException("网络异常");
            }

            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Timeout = 1000;
            HttpWebResponse response = request.GetResponse() as HttpWebResponse;

            // The header is compared as a whole string, so a value with extra parameters after
            // "audio/mpeg" is also rejected.
            if (response.Headers["Content-Type"] != "audio/mpeg")
            {
                if (File.Exists(savePath))
                {
                    File.Delete(savePath);
                }

                throw new WebException("下载文件失败");
            }

            // The body is written to a .part file and moved to savePath only once it is complete, so a
            // download that breaks off leaves no file at savePath for the cache check to reuse.
            string partPath = savePath + ".part";
            using (Stream ns = response.GetResponseStream())
            using (Stream fs = new FileStream(partPath, FileMode.Create))
            {
                // Copies the body in 1024-byte chunks until Read returns 0 at end of stream.
                byte[] buffer = new byte[1024];
                int readed = ns.Read(buffer, 0, buffer.Length);

                while (readed > 0)
                {
                    fs.Write(buffer, 0, readed);
                    readed = ns.Read(buffer, 0, buffer.Length);
                }
            }
            File.Move(partPath, savePath);
        }
        /// <summary>
        /// The result becomes the cache file name in PlayAudio, so a cached phoneme is found again
        /// only if this returns the same text for the same input each time.
        /// </summary>
        private string EncryptString(string str)
        {
            return SecurityUtil.Encrypt(str, "ENCRYPTION_KEY_PLACEHOLDER");
        }

        /// <summary>
        /// The reverse of EncryptString, using the same key.
        /// </summary>
        private string DecryptString(string str)
        {
            return SecurityUtil.Decrypt(str, "ENCRYPTION_KEY_PLACEHOLDER");
        }

        /// <summary>
        /// Called with null arguments from the button's InvokeAction, hence the null check before
        /// marking the event handled.
        /// </summary>
        void SpeekBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            SpeechAll();

            if (e != null)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Appends a blank cell in the current Mode and raises TextChanged and InsertClick. There
        /// is no MaxLength check here; ChangSpeekVisibility hides the add button once the limit is
        /// reached.
        /// </summary>
        void AddBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Add(this, Mode);
            RaiseEvent(new RoutedEventArgs(TextChangedEvent, this));
            this.RaiseEvent(new RoutedEventArgs(InsertClickEvent, this));

            if (e != null)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The message text is fixed and does not follow MaxLength.
        /// </summary>
        private void RaiseGreaterThanMaximumLength()
        {
            NotificationContent notificationContent = new NotificationContent() { Title = "", Message = "最多输入7个字" };
            NotificationManager.Show(notificationContent);
        }

        /// <summary>
        /// Init reads the template parts and uses AddBtn and SpeekBtn without null checks, so the
        /// template must provide both as StylusPlugInButton.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Init();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
        }

        /// <summary>
        /// Used only for items that are not CharacterStrokes; cells added by this class serve as
        /// their own containers, as IsItemItsOwnContainerOverride decides.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new CharacterStrokes();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is CharacterStrokes);
        }

        /// <summary>
        /// Every cell passes through here before it is shown, which is where it gets its event
        /// hooks and database objects.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            AttachHandlers((CharacterStrokes)element);
        }

        /// <summary>
        /// Copies the control's current database objects; a later DbAddress change reaches existing
        /// cells through OnDbAddressChanged instead.
        /// </summary>
        private void AttachHandlers(CharacterStrokes element)
        {
            element.CharacterChanged += Element_CharacterChanged;
            element.MultiInput += Character_MultiInput;
            element.DbAddress = DbAddress;
            element.BllChineseCharacter = bllChineseCharacter;
            element.BllChinesePhrases = bllChinesePhrases;
        }

        /// <summary>
        /// HasText turns false only when the single remaining cell is empty. If one of several
        /// cells is emptied, HasText keeps its value.
        /// </summary>
        private void Element_CharacterChanged(object sender, RoutedEventArgs e)
        {
            var current = sender as CharacterStrokes;
            if (Items.IndexOf(current) == 0 && Items.Count == 1 && string.IsNullOrEmpty(current.Character))
            {
                HasText = false;
            }
            else if (!string.IsNullOrEmpty(current.Character))
            {
                HasText = true;
            }

            ChangSpeekVisibility();
        }

        /// <summary>
        /// The override does nothing and does not call the base method; press tracking happens in
        /// OnPreviewMouseDown.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Dispatches the editing actions that cells report. index is the sender's position.
        /// defaultMode is Show when the control is in TextInput or Show mode, otherwise Default,
        /// and is the mode given to cells that are not being edited.
        /// </summary>
        void Character_MultiInput(object sender, RoutedEventArgs e)
        {
            var current = sender as CharacterStrokes;
            var arg = e as MultiInputMessages;

            int index = Items.IndexOf(current);
            CharacterMode defaultMode = CharacterMode.Default;
            if (Mode == CharacterMode.TextInput || Mode == CharacterMode.Show)
            {
                defaultMode = CharacterMode.Show;
            }

            CharacterStrokes afterItem = null;
            switch (arg.EventMode)
            {
                case CharacterEventMode.InsertLeft:

                    // The warning only tells the user; the loop below still inserts as many
                    // characters as fit.
                    if (arg.InputString.Length + Text.Length > MaxLength)
                    {
                        RaiseGreaterThanMaximumLength();
                    }

                    for (int i = 0; i < arg.InputString.Length; i++)
                    {
                        // Stops at MaxLength. Example with MaxLength 7 and five cells, inserting
                        // "ABC" at index 2: A goes to 2 (six cells), B goes to 3 (seven cells),
                        // and C is dropped.
                        if (index + i >= MaxLength || Items.Count >= MaxLength)
                        {
                            break;
                        }

                        afterItem = new CharacterStrokes() { Mode = defaultMode, Width = current.Width, Height = current.Height };
                        afterItem.ApplyTemplate();

                        // A whitespace character becomes a blank cell. arg.exacts is indexed by
                        // the same i, so it must hold one entry per character of InputString.
                        if (!string.IsNullOrWhiteSpace(arg.InputString[i].ToString()))
                        {
                            afterItem.Pinyin = arg.exacts[i].Pinyin;
                            afterItem.Character = arg.InputString[i].ToString();
                        }
                        Items.Insert(index + i, afterItem);
                    }

                    RaiseEvent(new RoutedEventArgs(TextChangedEvent, this));

                    // The last inserted cell becomes the editing cell, which places the caret
                    // after the inserted text.
                    if (afterItem != null)
                    {
                        afterItem.Mode = CharacterMode.TextInput;
                    }

                    break;
                case CharacterEventMode.InsertRigth:

                    if (arg.InputString.Length + Text.Length > MaxLength)
                    {
                        RaiseGreaterThanMaximumLength();
                    }

                    for (int i = 0; i < arg.InputString.Length; i++)
                    {
                        // Cells go after the sender, so the bound is index + i + 1. For a sender
                        // at index 6 with MaxLength 7, nothing is inserted.
                        if (index + i + 1 >= MaxLength || Items.Count >= MaxLength)
                        {
                            break;
                        }

                        afterItem = new CharacterStrokes() { Mode = defaultMode, Width = current.Width, Height = current.Height };
                        afterItem.ApplyTemplate();

                        if (!string.IsNullOrWhiteSpace(arg.InputString[i].ToString()))
                        {
                            afterItem.Pinyin = arg.exacts[i].Pinyin;
                            afterItem.Character = arg.InputString[i].ToString();
                        }
                        Items.Insert(index + i + 1, afterItem);
                    }

                    RaiseEvent(new RoutedEventArgs(TextChangedEvent, this));

                    if (afterItem != null)
                    {
                        afterItem.Mode = CharacterMode.TextInput;
                    }

                    break;
                case CharacterEventMode.Backspace:
                    // The only cell is never removed.
                    if (Items.Count == 1)
                    {
                        return;
                    }

                    CharacterStrokes newItem;
                    // Editing moves to the left neighbour, or to the right one when the first cell
                    // is removed.
                    if (index >= 1)
                    {
                        newItem = Items[index - 1] as CharacterStrokes;
                    }
                    else
                    {
                        newItem = Items[index + 1] as CharacterStrokes;
                    }
                    Items.Remove(current);
                    newItem.CursorLeft = false;
                    newItem.Mode = CharacterMode.TextInput;
                    break;
                case CharacterEventMode.MoveLeft:
                    // Nothing happens at the first cell or with only one cell.
                    if (Items.Count == 1 || index == 0)
                    {
                        return;
                    }

                    if (index > 0)
                    {
                        current.SelectedVisibility = Visibility.Collapsed;
                        current.Mode = CharacterMode.Default;
                        var preItem = Items[index - 1] as CharacterStrokes;
                        preItem.Mode = CharacterMode.TextInput;
                    }
                    break;
                case CharacterEventMode.MoveRight:
                    if (Items.Count == 1 || index == Items.Count - 1)
                    {
                        return;
                    }
                    current.SelectedVisibility = Visibility.Collapsed;
                    current.Mode = CharacterMode.Default;
                    var nextItem = Items[index + 1] as CharacterStrokes;
                    // The next cell gets its caret on the left side and selection index 0 as it
                    // takes over editing.
                    nextItem.CursorLeft = true;
                    nextItem.Mode = CharacterMode.TextInput;
                    nextItem.SelectedIndex = 0;
                    break;
                case CharacterEventMode.Selected:
                    // SelectIndex 1 moves the selection one cell left and 2 one cell right,
                    // limited at both ends. Example: index 0 with SelectIndex 1 stays at 0. The
                    // chosen cell edits; all others drop to defaultMode with their selection
                    // hidden.
                    var newIndex = index;
                    if (arg.SelectIndex == 1 && index != 0)
                    {
                        newIndex = newIndex - 1;
                    }

                    if (arg.SelectIndex == 2 && index < Items.Count - 1)
                    {
                        newIndex = newIndex + 1;
                    }

                    for (int i = 0; i < Items.Count; i++)
                    {
                        (Items[i] as CharacterStrokes).SelectedVisibility = i == newIndex ? Visibility.Visible : Visibility.Collapsed;
                        var tempMode = i == newIndex ? CharacterMode.TextInput : defaultMode;
                        // Mode is written only when it differs, so cells already in the right mode
                        // are left untouched.
                        if ((Items[i] as CharacterStrokes).Mode != tempMode)
                        {
                            (Items[i] as CharacterStrokes).Mode = tempMode;
                        }
                    }

                    break;
                case CharacterEventMode.Deleting:
                    // Deleting the last cell closes the hosting window after disposing the
                    // control. With no Window ancestor the cell stays. TextChanged is raised in
                    // every case.
                    if (Items.Count > 1)
                    {
                        Items.Remove(current);
                    }
                    else
                    {
                        var window = TreeHelper.TryFindParent<Window>(this);
                        if (window != null)
                        {
                            Dispose();
                            window.Close();
                        }
                    }

                    RaiseEvent(new RoutedEventArgs(TextChangedEvent, this));
                    break;
                case CharacterEventMode.DeletingBack:

                    // Offset is counted from the sender: index 2 with Offset 1 removes the cell at
                    // 3, and Offset 0 removes the sender itself. A sole cell is kept when Offset
                    // is 0.
                    if (Items.Count == 1 && arg.Offset == 0)
                    {
                        return;
                    }

                    if (index + arg.Offset < Items.Count)
                    {
                        Items.Remove(Items[index + arg.Offset]);
                    }

                    break;
                // Reads only this cell, cancelling any reading in progress first.
                case CharacterEventMode.Speech:
                    SpeechBubble();

                    CanclePlayAudio();

                    var phoneme = current.GetPhoneme();
                    List<ReadModel> phonemes = new List<ReadModel>();
                    phonemes.Add(new ReadModel() { Character = current.Character, Phoneme = phoneme });
                    PlayAudio(phonemes);
                    break;
                case CharacterEventMode.PlayAnimation:

                    // Every other cell is held while the sender's animation plays.
                    for (int i = 0; i < Items.Count; i++)
                    {
                        if (index != i)
                        {
                            (Items[i] as CharacterStrokes).HoldAnimation();
                        }
                    }
                    break;
                case CharacterEventMode.GotFocus:
                case CharacterEventMode.LostFocus:
                    // Both focus actions raise only TextLostFocus, and only when no cell is in
                    // TextInput mode.
                    foreach (CharacterStrokes sel in Items)
                    {
                        if (sel.Mode == CharacterMode.TextInput)
                        {
                            return;
                        }
                    }
                    RaiseEvent(new RoutedEventArgs(TextLostFocusEvent, this));
                    break;
                case CharacterEventMode.TextChanged:
                    RaiseEvent(new RoutedEventArgs(TextChangedEvent, this));
                    break;
            }
        }

        /// <summary>
        /// Backspace acts on the first cell whose selection is visible. A sole cell is cleared in
        /// place; otherwise the cell is removed and a neighbour takes editing, as in the Backspace
        /// action. Handling the key keeps it from reaching the cells.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Back)
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    if ((Items[i] as CharacterStrokes).SelectedVisibility is Visibility.Visible)
                    {
                        if (Items.Count == 1)
                        {
                            (Items[i] as CharacterStrokes).Character = "";
                            (Items[i] as CharacterStrokes).CharacterNullOrEmpty();
                            (Items[i] as CharacterStrokes).SelectedVisibility = Visibility.Collapsed;
                        }
                        else
                        {
                            CharacterStrokes newItem;
                            if (i >= 1)
                            {
                                newItem = Items[i - 1] as CharacterStrokes;
                            }
                            else
                            {
                                newItem = Items[i + 1] as CharacterStrokes;
                            }
                            Items.Remove(Items[i]);
                            newItem.Mode = CharacterMode.TextInput;
                        }

                        e.Handled = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs when a container is released, for example after removal from Items, and unhooks its
        /// MultiInput handler.
        /// </summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
            RemoveHandlers((CharacterStrokes)element);
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            // A press with any other button resets the point to (0,0), so a later release exactly
            // at (0,0) also counts as a click.
            pressPoint = e.LeftButton == MouseButtonState.Pressed ? Mouse.GetPosition(this) : new Point();
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);

            Point releasePoint = Mouse.GetPosition(this);
            // Selected only when press and release are at exactly the same point inside the
            // control's bounds; any movement between them clears it.
            IsSelected = pressPoint.X == releasePoint.X && pressPoint.Y == releasePoint.Y && releasePoint.X >= 0 && releasePoint.X <= ActualWidth &&
                    releasePoint.Y >= 0 && releasePoint.Y <= ActualHeight;
        }

        private void RemoveHandlers(CharacterStrokes element)
        {
            element.MultiInput -= Character_MultiInput;
        }

        /// <summary>
        /// Every add, insert or remove refreshes the button visibility.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            ChangSpeekVisibility();
        }

        /// <summary>
        /// Updates the read-all, add and delete buttons once, 0.2 s later at Render priority,
        /// reading the cells as they are then. Each call starts its own one-shot timer, so several
        /// quick calls each run once.
        /// </summary>
        public void ChangSpeekVisibility()
        {
            var timer = new DispatcherTimer(DispatcherPriority.Render)
            {
                Interval = TimeSpan.FromSeconds(0.2),
            };
            timer.Tick += delegate
            {
                timer.Stop();

                SpeekVisibility = CanSpeekVisibility ? Visibility.Visible : Visibility.Hidden;

                if (addBtn != null)
                {
                    // The add button stays visible while the cell count is below MaxLength.
                    addBtn.Visibility = Items.Count < MaxLength ? Visibility.Visible : Visibility.Hidden;
                }

                foreach (CharacterStrokes item in Items)
                {
                    if (item.DelectBtn != null)
                    {
                        // Delete buttons appear only when more than one cell exists, which matches
                        // the Deleting action keeping the last cell.
                        item.DelectBtn.Visibility = Items.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Joins the characters of all cells; blank cells add nothing, so Text.Length can be
        /// smaller than Items.Count.
        /// </summary>
        public string Text
        {
            get
            {
                string result = "";
                foreach (CharacterStrokes sel in Items)
                {
                    result += sel.Character;
                }
                return result;
            }
        }

        /// <summary>
        /// Needs at least two cells with pinyin, so single-character text hides the read-all
        /// button; a single cell can still be read through the Speech action.
        /// </summary>
        public bool CanSpeekVisibility
        {
            get
            {
                int count = 0;
                foreach (CharacterStrokes sel in Items)
                {
                    if (sel.PinyinCount > 0)
                    {
                        count++;
                    }
                }
                return count > 1;
            }
        }

        public bool HasText
        {
            get { return (bool)GetValue(HasTextProperty); }
            set
            {
                SetValue(HasTextProperty, value);
            }
        }

        private static void OnHasTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public Visibility SpeekVisibility
        {
            get { return (Visibility)GetValue(SpeekVisibilityProperty); }
            set
            {
                SetValue(SpeekVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Reads both values but makes no change.
        /// </summary>
        private static void OnSpeekChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var oldValue = (Visibility)e.OldValue;
            var newValue = (Visibility)e.NewValue;

        }

        public bool IsPopupOpen
        {
            get { return (bool)GetValue(IsPopupOpenProperty); }
            set { SetValue(IsPopupOpenProperty, value); }
        }

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        public string DbAddress
        {
            get { return (string)GetValue(DbAddressProperty); }
            set { SetValue(DbAddressProperty, value); }
        }

        /// <summary>
        /// An address that is not an existing file clears both database objects and hands every
        /// cell an empty address. An existing file gets the shared BLLChineseCharacter instance and
        /// a new phrase object with a SQLite connection string.
        /// </summary>
        private static void OnDbAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as CharactersControl;
            var address = e.NewValue.ToString();
            if (!System.IO.File.Exists(address))
            {
                control.bllChineseCharacter = null;
                control.bllChinesePhrases = null;
                address = string.Empty;
            }
            else
            {
                control.bllChineseCharacter = BLLChineseCharacter.Instance;
                control.bllChinesePhrases = new BLLChinesePhrases("data source=" + address + ";version=3;");
            }
            // Updates the cells that exist now; cells added later get the same objects in
            // AttachHandlers.
            foreach (CharacterStrokes item in control.Items)
            {
                item.DbAddress = address;
                item.BllChineseCharacter = control.bllChineseCharacter;
                item.BllChinesePhrases = control.bllChinesePhrases;
            }
        }

        /// <summary>
        /// Renders the control at 96 DPI into BaseFolder/mirror/{Id}.png, stores that path in info,
        /// rebuilds info.Characters from the cells and returns the JSON that the restore
        /// constructor and SetText with json read back.
        /// </summary>
        public string CreateElementScreenshot()
        {
            var bitmap = new RenderTargetBitmap((int)RenderSize.Width, (int)RenderSize.Height, 96d, 96d,
            System.Windows.Media.PixelFormats.Default);

            // Layout is redone at the current RenderSize before rendering, so the bitmap matches
            // the control's size.
            Measure(RenderSize);
            Arrange(new Rect(RenderSize));
            bitmap.Render(this);

            var png = new PngBitmapEncoder();
            png.Frames.Add(BitmapFrame.Create(bitmap));

            var folder = Path.Combine(Constants.BaseFolder, "mirror");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // info can be null after a saved JSON of "null" was parsed in InitCharacters.
            if (info == null)
            {
                info = new SaveCharacterInfo();
            }

            using (FileStream stram = File.Open(Path.Combine(folder, $"{Id}.png"), FileMode.OpenOrCreate))
            {
                png.Save(stram);
                info.Path = stram.Name;
            }

            info.Characters.Clear();
            for (int i = 0; i < Items.Count; i++)
            {
                info.Characters.Add((Items[i] as CharacterStrokes).CharacterInfo);
            }
            info.Id = Id;
            return JsonConvert.SerializeObject(info);

        }

        /// <summary>
        /// After 1.5 s, renders the ImageGird part into LocalFolder/mirror/{Id}.png and stores the
        /// path in info. The image is not returned, and Init must have run first so imageGird is
        /// set.
        /// </summary>
        public void GenElementBitmap()
        {
            var timer = new DispatcherTimer(DispatcherPriority.Render)
            {
                Interval = TimeSpan.FromSeconds(1.5),
            };
            timer.Tick += delegate
            {
                timer.Stop();

                var bitmap = new RenderTargetBitmap((int)imageGird.RenderSize.Width, (int)imageGird.RenderSize.Height, 96d, 96d,
                 System.Windows.Media.PixelFormats.Default);

                imageGird.Measure(imageGird.RenderSize);
                imageGird.Arrange(new Rect(imageGird.RenderSize));
                bitmap.Render(imageGird);

                var png = new PngBitmapEncoder();
                png.Frames.Add(BitmapFrame.Create(bitmap));

                // Writes under Constants.LocalFolder, while CreateElementScreenshot writes under
                // Constants.BaseFolder.
                var folder = Path.Combine(Constants.LocalFolder, "mirror");
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                using (FileStream stram = File.Open(Path.Combine(folder, $"{Id}.png"), FileMode.OpenOrCreate))
                {
                    png.Save(stram);
                    info.Path = stram.Name;
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Scales every cell from a resize drag, changing it by a quarter of the drag and keeping
        /// its aspect ratio. Example of a horizontal drag: ActualWidth 100, ActualHeight 80,
        /// HorizontalChange 40 gives width 110, ratio 1.1 and height 88. Each dimension is applied
        /// only above its minimum.
        /// </summary>
        public void SizeChange(ControlResizeEventArgs e)
        {
            foreach (CharacterStrokes sel in Items)
            {
                if (e.LeftDirection != null)
                {
                    var tempWidth = sel.ActualWidth + e.HorizontalChange / 4;
                    var rate = tempWidth / sel.ActualWidth;
                    if (tempWidth > sel.MinWidth)
                    {
                        sel.Width = tempWidth;
                    }

                    var tempHeight = sel.ActualHeight * rate;
                    if (tempHeight > sel.MinHeight)
                    {
                        sel.Height = tempHeight;
                    }
                }
                else if (e.TopDirection != null)
                {
                    var tempHeight = sel.ActualHeight + e.VerticalChange / 4;
                    if (tempHeight > sel.MinHeight)
                    {
                        sel.Height = tempHeight;
                    }

                    // The ratio uses the computed height even when that height was too small and
                    // was not applied.
                    var rate = tempHeight / sel.ActualHeight;
                    var tempWidth = sel.ActualWidth * rate;
                    if (tempWidth > sel.MinWidth)
                    {
                        sel.Width = tempWidth;
                    }
                }
            }
        }

        public void SetToolData(string toolData)
        {

        }

        public string GetToolData()
        {
            return "";
        }

        /// <summary>
        /// Builds a new info on the UI thread, so the method can be called from any thread. The
        /// serialize and deserialize round trip returns a separate object. The info field is
        /// replaced, and its earlier Path is not carried over.
        /// </summary>
        public SaveCharacterInfo GetInfo()
        {
            return JsonConvert.DeserializeObject<SaveCharacterInfo>(Dispatcher.Invoke(() =>
            {
                info = new SaveCharacterInfo();
                info.Characters.Clear();
                for (int i = 0; i < Items.Count; i++)
                {
                    info.Characters.Add((Items[i] as CharacterStrokes).CharacterInfo);
                }
                info.Id = Id;
                return JsonConvert.SerializeObject(info);
            }));
        }

        /// <summary>
        /// Like the json InitCharacters, but saved cells are always restored in Show mode, and Mode
        /// and the info field are left unchanged. Null entries become blank cells in the current
        /// Mode.
        /// </summary>
        public void SetInfo(SaveCharacterInfo info)
        {
            if (info == null)
            {
                return;
            }
            Id = info.Id;
            var characterInfos = info.Characters;
            if (characterInfos == null || characterInfos.Count == 0)
            {
                return;
            }
            Items.Clear();
            for (int i = 0; i < characterInfos.Count; ++i)
            {
                if (characterInfos[i] == null)
                {
                    Add(this, Mode);
                }
                else
                {
                    Add(this, CharacterMode.Show, characterInfos[i].SelectedPinyin, characterInfos[i].Character, characterInfos[i]);
                }
            }
        }

        public ImageSource GetToolThumb()
        {
            return null;
        }

        /// <summary>
        /// Shared by InitCharacters, CreateElementScreenshot, GenElementBitmap and GetInfo; each of
        /// them reads or replaces this object.
        /// </summary>
        private SaveCharacterInfo info = new SaveCharacterInfo();


        /// <summary>
        /// Wires the template buttons and returns false on every call. The InvokeAction delegates
        /// pass null arguments, which both handlers check for.
        /// </summary>
        public bool Init()
        {
            addBtn = GetTemplateChild("AddBtn") as StylusPlugInButton;
            imageGird = GetTemplateChild("ImageGird") as Grid;

            speekBtn = GetTemplateChild("SpeekBtn") as StylusPlugInButton;
            addBtn.PreviewMouseDown += AddBtn_PreviewMouseDown;
            speekBtn.PreviewMouseDown += SpeekBtn_PreviewMouseDown;

            addBtn.InvokeAction = () =>
            {
                AddBtn_PreviewMouseDown(null, null);
            };
            speekBtn.InvokeAction = () =>
            {
                SpeekBtn_PreviewMouseDown(null, null);
            };
            ChangSpeekVisibility();
            return false;
        }

        /// <summary>
        /// For buttons that live outside the template; wires them the same way Init wires the
        /// template parts.
        /// </summary>
        public void InitButton(StylusPlugInButton addBtn, StylusPlugInButton speekBtn)
        {
            this.addBtn = addBtn;
            this.speekBtn = speekBtn;

            this.addBtn.PreviewMouseDown += AddBtn_PreviewMouseDown;
            this.speekBtn.PreviewMouseDown += SpeekBtn_PreviewMouseDown;

            this.addBtn.InvokeAction = () =>
            {
                AddBtn_PreviewMouseDown(null, null);
            };
            this.speekBtn.InvokeAction = () =>
            {
                SpeekBtn_PreviewMouseDown(null, null);
            };
            ChangSpeekVisibility();
        }

        public void SetPopupParent(IntPtr handle)
        {
            //do nothing
        }

        public void UnInit()
        {
            //do nothing
        }

        public void SetInfo(string info)
        {
            //do nothing
        }

        public void SetPropretyChanged(object sender, string eas)
        {
            //do nothing
        }

        /// <summary>
        /// True as soon as any cell reports focus in its text box.
        /// </summary>
        public bool GetIsTextFocus()
        {
            bool isWillFocus = false;

            foreach (CharacterStrokes sel in Items)
            {
                if (sel.IsTestFocused)
                {
                    isWillFocus = true;
                    break;
                }
            }
            return isWillFocus;
        }

        /// <summary>
        /// Focuses the last cell; does nothing when there are no cells.
        /// </summary>
        public void FocusToCharacter()
        {
            if (Items.Count < 1)
                return;
            CharacterStrokes sel = Items[Items.Count - 1] as CharacterStrokes;
            sel.FocusText();
        }

        /// <summary>
        /// Puts every cell back into the control's Mode and moves keyboard focus from a focused
        /// text box to the next element.
        /// </summary>
        public void ReleaseFocus()
        {
            foreach (CharacterStrokes character in this.Items)
            {
                character.Mode = this.Mode;
                character.UpdateMode();
                if (character.IsTestFocused)
                {
                    character.InputTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }

        public ICommand SpeekCommand
        {
            get { return (ICommand)GetValue(SpeekCommandProperty); }
            set { SetValue(SpeekCommandProperty, value); }
        }

        public ICommand CancelCommand
        {
            get { return (ICommand)GetValue(CancelCommandProperty); }
            set { SetValue(CancelCommandProperty, value); }
        }

        public ICommand InsertCommand
        {
            get { return (ICommand)GetValue(InsertCommandProperty); }
            set { SetValue(InsertCommandProperty, value); }
        }

        public ICommand AddCommand
        {
            get { return (ICommand)GetValue(AddCommandProperty); }
            set { SetValue(AddCommandProperty, value); }
        }

        public CharacterMode Mode
        {
            get { return (CharacterMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        private static void OnCharacterModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var current = d as CharactersControl;
            if (current == null)
            {
                return;
            }

            // The popup is open exactly when the mode is Default.
            current.IsPopupOpen = current.Mode == CharacterMode.Default;

            if (current.addBtn != null)
            {
                // The add button is hidden in Default mode or once MaxLength cells exist.
                current.addBtn.Visibility = !(current.Items.Count >= current.MaxLength || current.Mode.Equals(CharacterMode.Default)) ? Visibility.Visible : Visibility.Hidden;
            }

            foreach (var item in current.Items)
            {
                if (item is CharacterStrokes character)
                {
                    character.Mode = current.Mode;
                }
            }

            var newValue = (CharacterMode)e.NewValue;
            // Entering TextInput or Default focuses the last cell.
            if (newValue is CharacterMode.TextInput || newValue is CharacterMode.Default)
            {
                current.FocusToCharacter();
            }
        }

        public event RoutedEventHandler InsertClick
        {
            add { AddHandler(InsertClickEvent, value); }
            remove { RemoveHandler(InsertClickEvent, value); }
        }

        public event RoutedEventHandler CancelClick
        {
            add { AddHandler(CancelClickEvent, value); }
            remove { RemoveHandler(CancelClickEvent, value); }
        }

        public event RoutedEventHandler SpeechClick
        {
            add { AddHandler(SpeechClickEvent, value); }
            remove { RemoveHandler(SpeechClickEvent, value); }
        }

        public event RoutedEventHandler TextGotFocus
        {
            add { AddHandler(TextGotFocusEvent, value); }
            remove { RemoveHandler(TextGotFocusEvent, value); }
        }

        public event RoutedEventHandler TextLostFocus
        {
            add { AddHandler(TextLostFocusEvent, value); }
            remove { RemoveHandler(TextLostFocusEvent, value); }
        }

        public event RoutedEventHandler TextChanged
        {
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }

        /// <summary>
        /// Handles only assemblies whose simple name starts with "JiebaNet", taken before the first
        /// comma: "JiebaNet.Segmenter, Version=..." becomes "JiebaNet.Segmenter". Returning null
        /// for any other name leaves resolution to the runtime.
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string name = args.Name.Split(',')[0];
            if (!name.StartsWith("JiebaNet"))
            {
                return null;
            }

            // Looks for the DLL in libs/common under Constants.LocalFolder.
            string args_path = Path.Combine(Constants.LocalFolder, "libs", "common", $"{name}.dll");
            if (File.Exists(args_path))
            {
                return Assembly.LoadFile(args_path);
            }
            else
            {
                // If the DLL is missing, the user is asked whether to open the download page;
                // either way null is returned and the load fails.
                if (MessageBox.Show("检测到安装目录不完整，是否访问官网进行重新下载安装？", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    new System.Diagnostics.Process
                    {
                        StartInfo =
                        {
                            FileName = "https://whiteboard.example",
                            UseShellExecute = true
                        }
                    }.Start();
                }
                return null;
            }
        }

        /// <summary>
        /// A new GUID from the constructor, replaced by the saved Id on restore; it also names the
        /// mirror PNG files.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Setting it also writes Canvas.Left and Canvas.Top, which position the control only when
        /// its parent is a Canvas.
        /// </summary>
        public Point Location
        {
            get
            {
                return _location;
            }

            set
            {
                _location = value;
                Canvas.SetLeft(this, value.X);
                Canvas.SetTop(this, value.Y);
            }
        }

        public Rect Bound => new Rect(this.Location.X, this.Location.Y, this.ActualWidth, this.ActualHeight);

        public bool IsSelected { get; set; }

        public bool Dirty { get; set; }

        public Matrix ScaleMatrix { get; set; }
        public bool Resizable => true;

        public bool KeepScale => true;
        public bool CanRotate => false;

        public bool CanTransPoint => false;

        public double Rotate { get; set; }

        public Thickness MarginBound => new Thickness(0);

        /// <summary>
        /// The copy starts from a new control, with its own Id, and drops its blank cell. It then
        /// copies each cell's pinyin and character in Default mode; CharacterInfo, Mode and Id are
        /// not copied.
        /// </summary>
        public IBaseAtom Clone()
        {
            CharactersControl control = new CharactersControl() { DbAddress = DbAddress, MaxLength = MaxLength };
            control.Items.Clear();
            for (int i = 0; i < Items.Count; i++)
            {
                var item = Items[i] as CharacterStrokes;
                control.Add(control, CharacterMode.Default, item.Pinyin, item.Character);
            }
            return control;
        }

        /// <summary>
        /// Returns 1 for a point inside the bounds, edges included, and -1 otherwise.
        /// </summary>
        public int HitShape(Point point)
        {
            if (Location.X <= point.X && point.X <= Location.X + ActualWidth && Location.Y <= point.Y && point.Y <= Location.Y + ActualHeight)
            {
                return 1;
            }
            return -1;
        }

        /// <summary>
        /// The index argument is not used.
        /// </summary>
        public void MoveTo(Rect newRect, int index = 0)
        {
            Location = new Point(newRect.X, newRect.Y);
            Width = newRect.Width;
            Height = newRect.Height;
        }

        private bool disposed = false;

        public Point _location;

        /// <summary>
        /// Runs only without an earlier Dispose; with disposing false nothing is released except
        /// setting the flag.
        /// </summary>
        ~CharactersControl()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stops the player shared through HanziManager, which also stops playback started by any
        /// other control, then disposes each cell that implements IDisposable and the synthesizer.
        /// Later calls do nothing once disposed is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    HanziManager.MediaPlayer?.Stop();

                    foreach (var item in Items)
                    {
                        (item as IDisposable)?.Dispose();
                    }

                    speech.Dispose();
                }
            }
            disposed = true;
        }
    }
}
