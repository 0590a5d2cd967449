/*
 * Reports MPPS steps by trading XML queue files with an external DicomGW process. Start copies the
 * plugin settings into static fields, loads the TugId tag table and the RIS code table, empties or
 * creates the request and response folders, and launches DicomGW. sendMPPS builds a QueueRoot tree
 * whose groups and slots follow the rows of the tag table. It writes that tree as a request file,
 * polls the response folder for the file of the matching name, and copies status, error text and
 * SOP instance UID back to the caller while updating the channel entries in DaEntitys. SystemEnd
 * and End stop DicomGW through a helper executable, then force it to end if needed. Start has to
 * run before sendMPPS, because the tag table, folders, timeout and flags all come from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Dradevio.Platform.CommonResources.PluginBases;
using Dradevio.Platform.Frameworks.Infos;
using Dradevio.Platform.Frameworks.Creators;
using Dradevio.Platform.Frameworks.Datas;
using Microsoft.VisualBasic.FileIO;
using Dradevio.Consoles.DataAccessors.Settings.MppsDataAccessor;
using Dradevio.Consoles.DataAccessors.Datas.Orders;
using Dradevio.Consoles.DataAccessors.Datas.Orders.Ris;
using System.Xml;
using System.Xml.Serialization;

namespace Dradevio.Consoles.DataAccessors.MppsDataAccessor
{
    /// <summary>
    /// Plugin, data accessor and device-info provider in one class. Most of its state is static:
    /// settings loaded by one instance are seen by every instance, and the queue name counter is
    /// shared by all of them.
    /// </summary>
    public class MppsDataAccessor : DataAccessorBase, Dradevio.Platform.Frameworks.Interfaces.IPlugin, Dradevio.Platform.Frameworks.Interfaces.IQuery, IMppsDataAccessorInterface
        , Dradevio.Platform.Frameworks.Interfaces.IDataAccessor, Dradevio.Consoles.DataAccessors.Datas.Orders.Ris.IMppsDeviceInfo
    {

        #region Commonメンバ
        /// <summary>
        /// Set by the constructor to the instance being built, then handed to
        /// DataAccessorInstanceInfo in Initialize. The registered accessor is therefore whichever
        /// instance was constructed last.
        /// </summary>
        public static MppsDataAccessor gMppsDataAccessor;                         // MppsDataAccessorクラスへA Global access point.

        //MppsファイルFolder
        public static string ScuReqFolder;      // Scu Request Que Folder
        /// <summary>
        /// Both queue folders come from the settings in SetupInforead. CheckFolder empties them
        /// during Start. sendMPPS writes each request into ScuReqFolder and waits for the matching
        /// response file in ScuResFolder.
        /// </summary>
        public static string ScuResFolder;      // Scu Response Que Folder
        /// <summary>
        /// Number of seconds to wait for a response. sendMPPS polls every 100 ms, so 30 gives up to
        /// 300 polls. A setting that does not parse leaves 0, which allows a single look before the
        /// call reports a timeout.
        /// </summary>
        public static int nTimeOut;              // Response Queのマックスwaitタイム
        public static string AppEntityTitle;        // アプリケーションエンティティタイトル
        /// <summary>
        /// Used for tag 00080060 in the IMG_ACQ group of a create message when the study holds no
        /// value for that tag. A null setting falls back to an empty string.
        /// </summary>
        public static string Modality;              // モダリティ区分
        /// <summary>
        /// DicomGwexePath is used to launch DicomGW, and its file name without extension is what
        /// Exist searches for among running processes. DicomGwEndexePath is the helper that
        /// DicomGWEnd runs to ask DicomGW to stop.
        /// </summary>
        public static string DicomGwexePath;       // DicomGWのファイルパス
        public static string DicomGwEndexePath;       // DicomGW終了処理のファイルパス
        /// <summary>
        /// When false, sendMPPS sends no referenced image sequence in the series items. RAD_DOSE
        /// and FILM_CONS then keep their empty tag arrays. When true, all three are filled from the
        /// exposure data.
        /// </summary>
        public static bool ShotDetailInfoSendFlg;   // 撮影詳細情報送付フラグ
        private System.Diagnostics.Process _h_process = null;        // DicomGWプロセス

        /// <summary>
        /// Setting strings that sendMPPS reads as flags: "0" turns a flag off, and any other value,
        /// null included, turns it on. The first flag makes this code generate SOP instance UIDs
        /// itself. Both flags together also fill tags 00080016 and 00080018 of the create request.
        /// </summary>
        public static string bAffectedSOPInstanceUID;
        public static string bSOPInstanceUID;

        /// <summary>
        /// Prefix of every queue file name built by CreateQueFileName. QUE_FILE_EXT is appended
        /// there, removed again by MakeKeyword, and put back when the request and response paths
        /// are formed.
        /// </summary>
        public static string QUE_SERVICE_NAME = "Mpps";
        public static string QUE_FILE_EXT = ".txt";
        /// <summary>
        /// Path of the comma separated tag table that ReadTugDBid loads into TugIdrow.
        /// </summary>
        public static string TugIdfilePath;	// TugIDファイルパス
        /// <summary>
        /// Copied verbatim into every SOP instance UID made by SopInstanceUidMake, between the
        /// fixed leading parts and the date.
        /// </summary>
        public static string SerialNo;	// シリアルNo
        /// <summary>
        /// Read by ReadRisMwm2ExpDicom at the end of Start. The rows feed the code values of
        /// changed protocols in sendMPPS.
        /// </summary>
        public static string RisCodeTablePath;
        /// <summary>
        /// Keys of the parameters attached to the event that sendMPPS creates when a response
        /// carries a status other than 0000.
        /// </summary>
        private static string GW_STATUS = "STATUS";
        private static string GW_ERROR_CODE = "ERRORCODE";
        private static string GW_ERROR_MESSAGE = "ERRORMESSAGE";
        /// <summary>
        /// Only the value "1" enables channel 1 in Start. WriteRequestXml takes the request target
        /// from enabled entries, so any other value leaves the target as this code found it.
        /// </summary>
        public static string ChannelLock;

        public static string Log4netConfigPath;
        public static string currentPath = null;
        #endregion

        #region eventIDメンバ
        /// <summary>
        /// Event IDs passed to CreateEventInfo: the first for an initialization failure in Start or
        /// Initialize, the second for a settings failure in Start, the third for a response timeout
        /// in sendMPPS.
        /// </summary>
        private static string ERROR_ID_INITIALIZE = "35520";
        private static string ERROR_ID_SETTING = "35521";
        private static string ERROR_ID_TIMEOUT = "35522";
        /// <summary>
        /// Status codes that StatusChk treats as connection errors, returning 1 for them.
        /// SetErrorCodeList copies them into ErrorCodeList.
        /// </summary>
        private static string ERROR_ID_CONNECTION_1 = "37352";
        private static string ERROR_ID_CONNECTION_2 = "37353";
        private static string ERROR_ID_CONNECTION_3 = "37354";
        private static string ERROR_ID_CONNECTION_4 = "37357";
        private static string ERROR_ID_CONNECTION_5 = "37358";
        private static string ERROR_ID_CONNECTION_6 = "37602";
        private static string ERROR_ID_CONNECTION_7 = "37605";
        private static string ERROR_ID_CONNECTION_8 = "37680";
        private static string ERROR_ID_CONNECTION_9 = "37681";
        #endregion

        /// <summary>
        /// SetErrorCodeList fills only the first nine slots, and the rest stay null. StatusChk
        /// still scans all 50 slots.
        /// </summary>
        private string[] ErrorCodeList = new string[50];

        #region TUGメンバ
        /// <summary>
        /// One string array per non-comment line of the tag table, kept in file order. Column 0
        /// names the info group, column 1 holds the DICOM tag as eight hex digits, column 2 holds
        /// the VR and column 3 the key passed to DataSource.GetValue. sendMPPS and
        /// GetInfoGroupTagCount index these columns directly, so every row needs at least four
        /// fields.
        /// </summary>
        public static string[][] TugIdrow;					// TUG IDリストテキスト

        /// <summary>
        /// Column positions inside each TugIdrow row, used wherever the table is read.
        /// </summary>
        private int INFO_GROUP_TAG_IDX = 0;			// TugIdrow[n][INFO_GROUP_TAG_IDX]
        private int DICOM_TAG_IDX = 1;			// TugIdrow[n][DICOM_TAG_IDX];
        private int VR_IDX = 2;			// TugIdrow[n][VR_IDX];
        private int DB_CODE_IDX = 3;			// TugIdrow[n][DB_CODE_IDX];
        private int PN_AREA_IDX = 4;			// TugIdrow[n][PN_AREA_IDX];
        #endregion

        #region DA接続メンバ
        //DAデータエンティティリスト
        public List<MppsDeviceInfo> DaEntitys = new List<MppsDeviceInfo>();
        #endregion

        #region MPPS
        /// <summary>
        /// Rows of the RIS code table, each keeping its own field count. sendMPPS matches column 4
        /// against an exposure's GEPK0003. It then copies columns 1, 0 and 2 into tags 00080100,
        /// 00080102 and 00080104.
        /// </summary>
        public static string[][] RisMwm2ExpDicomrow;				// EXIRIS2DICOMリストテキスト
        /// <summary>
        /// QueFileTime holds the second last used in a queue file name, and SqNum holds the counter
        /// within that second. Both are static, so every instance draws from one sequence.
        /// </summary>
        private static string QueFileTime;			// QueFileNameに使用する日付
        private static int SqNum;					// キューファイル識別子(Num)
        /// <summary>
        /// Taken only by CreateQueFileName, around the read and update of QueFileTime and SqNum.
        /// </summary>
        private object QueFileNameLock = new object();		// QueFileTimeの編集・利用を排他するためのロックオブジェクト
        #endregion

        // MppsDataAccessorSetting
        public Dradevio.Consoles.DataAccessors.Settings.MppsDataAccessor.MppsDataAccessorSetting _MppsDataAccessorSetting = null;
        /// <summary>
        /// Name passed to GetSystemPluginSetting in SetupInforead. A null result makes the whole
        /// setup fail.
        /// </summary>
        private string _MppsSettingFileName = "MppsDataAccessorSetting.xml";                    // Ｄａセッティング名
        /// <summary>
        /// Number of one-second waits that DicomGWEnd allows for DicomGW to exit before Terminate
        /// is used, so about 15 seconds.
        /// </summary>
        private const int _terminate_timeout = 15;			// DicomGW終了タイムアウト時間

        private Dradevio.Platform.Frameworks.Interfaces.ILog logger;	// logger
        private Dradevio.Platform.Frameworks.Interfaces.IStandardLog loggerSD;	//loggerSD

        #region 変数
        /// <summary>
        /// Raw CodeValueAdjust text from CodeValueSetting.xml, reloaded on every sendMPPS call.
        /// Convert.ToBoolean turns it into the flag that cuts protocol code values to 16
        /// characters.
        /// </summary>
        public string CodeValueAdjust;
        #endregion

        #region メンバ変数
        /// <summary>
        /// Backing fields for the IMppsDeviceInfo properties of the accessor itself. The
        /// per-channel state that Start and sendMPPS maintain lives in the MppsDeviceInfo entries
        /// of DaEntitys instead.
        /// </summary>
        private string _serviceType;                        // サービス種別
        private int _CHNumber;                              // チャンネルナンバー
        private int _DeviceStatus;                          // デバイスのステータス
        private string _ErrorCode;                          // エラーコード
        private bool _Enabled;                              // 対象チャンネルの接続設定有効/無効
        #endregion

        #region Methodメソッド

        public string ServiceType
        {
            get { return _serviceType; }
            set { _serviceType = value; }
        }

        public int CHNumber
        {
            get { return _CHNumber; }
            set { _CHNumber = value; }
        }

        public int DeviceStatus
        {
            get { return _DeviceStatus; }
            set { _DeviceStatus = value; }
        }

        public string ErrorCode
        {
            get { return _ErrorCode; }
            set { _ErrorCode = value; }
        }

        public bool Enabled
        {
            get { return _Enabled; }
            set { _Enabled = value; }
        }

        /// <summary>
        /// データソースの取得
        /// </summary>
        public Result GetDeviceInfo(out DataSource[] DeviceInfoList)
        {
            // Returns a new array of the current channel entries. The array is a snapshot, but the
            // entries are the same objects whose DeviceStatus and ErrorCode sendMPPS keeps
            // changing.
            Result ret = Result.SUCCESS;

            try
            {

                DeviceInfoList = DaEntitys.ToArray();
            }
            catch (Exception ex)
            {
                DeviceInfoList = null;
                ret = Result.ERROR_DEFAULT;
                logger.Error("GetDeviceInfo Error [" + ex.Message + "]");
            }

            return ret;
        }
        #endregion

        #region MppsDataAccessor 独自メソッド

        #region ファイルホルダー確認＆DicomGW立ち上げ

        /// <summary>
        /// Mpps開始処理
        /// </summary>
        /// <return>0:成功 1:失敗</return>
        public MppsFuncDaResult Start()
        {
            // Every step runs even when an earlier one failed. Each failure only raises
            // nErrorCount, and any count above zero turns the result into FAILURE at the end. Only
            // an exception skips the remaining steps.
            bool result;
            int nErrorCount = 0;
            MppsFuncDaResult eRet = MppsFuncDaResult.SUCCESS;
            EventInfo eventInfo;

            #region 開始ログ出力

            Platform.WriteLog("Start() Start", 0, true);

            #endregion

            try
            {
                #region 設定情報取得
                // Must run first: it fills the static paths, the timeout, the flags and TugIdrow,
                // which the later steps and every sendMPPS call rely on.
                result= SetupInforead();
                if (false == result)
                {
                    nErrorCount++;
                    var param = new Dictionary<string, string>();
                    Platform.PluginInstance.CreateEventInfo(ERROR_ID_SETTING, param, out eventInfo);
                }
                #endregion

                #region メンバ関数セット
                // 接続DAリストを初期化
                DaEntitys.Clear();

                // 登録1情報を生成
                MppsDeviceInfo mppsDaEntity = new MppsDeviceInfo();
                // DaEntitys was cleared just above, so a repeated Start does not duplicate
                // entries. Channel 1 is enabled only when ChannelLock is "1". Channel 2 is added
                // but never enabled here, so WriteRequestXml can only choose channel 1 as its
                // target.
                mppsDaEntity.ServiceType = "PPS";
                mppsDaEntity.CHNumber = 1;
                if (ChannelLock == "1")
                {
                    mppsDaEntity.Enabled = true;
                }
                // 登録1情報をリストに登録
                DaEntitys.Add(mppsDaEntity);

                // 登録2情報を生成
                MppsDeviceInfo mppsDaEntity2 = new MppsDeviceInfo();
                mppsDaEntity2.ServiceType = "PPS";
                mppsDaEntity2.CHNumber = 2;

                DaEntitys.Add(mppsDaEntity2);
                #endregion

                #region SopUid作成
                string strUid = SopInstanceUidMake();
                #endregion

                #region フォルダーのチェック/クリア＆DicomGWスタート
                // Que格納Folderを確認し、存在しなければ生成する
                result = this.CheckFolder();
                // CheckFolder deletes every file already in an existing queue folder and creates
                // missing ones, so sendMPPS starts with empty request and response folders.
                if (false == result)
                {
                    nErrorCount++;
                }
                // DicomGW起動
                result = this.DicomGWStart(DicomGwexePath);
                // A failed launch marks both channels 255, and a successful one marks them 1.
                // sendMPPS later checks for 255 to decide when a successful response should raise
                // a change notification.
                if (false == result)
                {
                    nErrorCount++;
                    var param = new Dictionary<string, string>();
                    Platform.PluginInstance.CreateEventInfo(ERROR_ID_INITIALIZE, param, out eventInfo);

                    foreach (MppsDeviceInfo mppsDaEntity3 in DaEntitys)
                    {
                        mppsDaEntity3.DeviceStatus = 255;
                    }
                }
                else
                {
                    foreach (MppsDeviceInfo mppsDaEntity3 in DaEntitys)
                    {
                        mppsDaEntity3.DeviceStatus = 1;
                    }
                }

                // ReadRisMwm2ExpDicom returns 1 on failure, so result is true here when the table
                // could not be read, and that counts as an error.
                result = (ReadRisMwm2ExpDicom(MppsDataAccessor.RisCodeTablePath) == 1);
                if (true == result)
                {
                    nErrorCount++;
                }

                #endregion

                if (0 < nErrorCount)
                {
                    eRet = MppsFuncDaResult.FAILURE;
                }
            }
            catch (Exception exception)
            {
                Platform.WriteLog(exception.Message, 1, true);
                eRet = MppsFuncDaResult.FAILURE;
            }

            #region 終了ログ出力
            Platform.WriteLog(string.Format("Start() End return[{0}]", eRet), 0, true);
            #endregion

            return eRet;
        }
        #endregion

        #region 設定情報読み込み
        /// <summary>
        /// Copies the plugin settings into the static fields, then loads the tag table and fills
        /// ErrorCodeList. A missing settings object returns false at once, skipping the table and
        /// the error code list. A tag table that fails to load only makes the result false. Any
        /// exception is logged and also gives false.
        /// </summary>
        private bool SetupInforead()
        {
            bool result = true;

            #region 開始ログ出力
            Platform.WriteLog(string.Format("SetupInforead() Start"));
            #endregion

            try
            {
                // セッティング情報を取得
                _MppsDataAccessorSetting = Platform.PluginInstance.GetSystemPluginSetting(this, _MppsSettingFileName, typeof(MppsDataAccessorSetting)) as MppsDataAccessorSetting;
                if (null == _MppsDataAccessorSetting)
                {
                    Platform.Log.ErrorFormat("cannot open file: {0}", _MppsSettingFileName);
                    return false;
                }
                // グローバル情報を取得
                ScuReqFolder = _MppsDataAccessorSetting.ScuReqFolder;
                ScuResFolder = _MppsDataAccessorSetting.ScuResFolder;
                // TryParse leaves nTimeOut at 0 when the text is missing or not a number. sendMPPS
                // then gives up after a single poll of the response folder.
                int.TryParse(_MppsDataAccessorSetting.nTimeOut, out nTimeOut);
                AppEntityTitle = _MppsDataAccessorSetting.AppEntityTitle;
                Modality = _MppsDataAccessorSetting.Modality;
                DicomGwexePath = _MppsDataAccessorSetting.DicomGwexePath;
                DicomGwEndexePath = _MppsDataAccessorSetting.DicomGwEndexePath;
                // Convert.ToBoolean accepts only "true" or "false", in any letter case, and gives
                // false for null. Any other text throws, so the catch returns false and the fields
                // assigned after this line keep their old values.
                ShotDetailInfoSendFlg = Convert.ToBoolean(_MppsDataAccessorSetting.ShotDetailInfoSendFlg);
                bAffectedSOPInstanceUID = _MppsDataAccessorSetting.bAffectedSOPInstanceUID;
                bSOPInstanceUID = _MppsDataAccessorSetting.bSOPInstanceUID;
                TugIdfilePath = _MppsDataAccessorSetting.TugIdfilePath;
                SerialNo = _MppsDataAccessorSetting.SerialNo;
                RisCodeTablePath = _MppsDataAccessorSetting.RisCodeTablePath;
                ChannelLock = _MppsDataAccessorSetting.ChannelLock;

                #region ログ出力
                Platform.WriteLog(string.Format("SetupInforead() ScpReqFolder=[{0}] ScpResFolder=[{1}] nTimeOut=[{2}] DicomGwexePath=[{3}] bAffectedSOPInstanceUID=[{4}] bSOPInstanceUID=[{5}] TugIdfilePath=[{6}] SerialNo=[{7}] DicomGwEndexePath=[{8}]",
                    ScuReqFolder, ScuResFolder, nTimeOut, DicomGwexePath, bAffectedSOPInstanceUID, bSOPInstanceUID, TugIdfilePath, SerialNo, DicomGwEndexePath));
                #endregion

                #region TUGID取得
                // ReadTugDBid reports failure as 1. The error code list below is still filled in
                // that case.
                if (1 == ReadTugDBid(TugIdfilePath))
                {
                    result = false;
                }
                #endregion

                SetErrorCodeList();
            }
            catch (Exception ex)
            {
                Platform.WriteLog("SetupInforead() Error[" + ex.Message + "]", 1, true);
                result = false;
            }

            #region 終了ログ出力
            Platform.WriteLog(string.Format("SetupInforead() End return[{0}]", result));
            #endregion

            return result;
        }
        #endregion

        #region Watch開始
        /// <summary>MPPS送信用ファイル監視開始処理</summary>
        /// <return>0:成功 1:失敗</return>
        public MppsFuncDaResult StartWatch()
        {
            // Only logs and returns SUCCESS. Nothing is watched here, and the result never varies.
            MppsFuncDaResult eRet = MppsFuncDaResult.SUCCESS;

            #region 開始ログ出力
            Platform.WriteLog(string.Format("StartWatch() Start"));
            #endregion

            #region 終了ログ出力

            Platform.WriteLog(string.Format("StartWatch() End return[{0}]", eRet));
            #endregion

            return eRet;
        }

        #endregion

        #region EndWatch
        /// <summary>MPPS送信用ファイル監視停止処理</summary>
        /// <return>0:成功 1:失敗</return>
        public MppsFuncDaResult EndWatch()
        {
            // Like StartWatch, this only logs and returns SUCCESS.
            MppsFuncDaResult eRet = MppsFuncDaResult.SUCCESS;

            #region 開始ログ出力
            Platform.WriteLog(string.Format("EndWatch() Start"));
            #endregion

            #region 終了ログ出力
            Platform.WriteLog(string.Format("EndWatch() End return[{0}]", eRet));
            #endregion
            return eRet;
        }
        #endregion

        #region TugID取得
        /// <summary>
        /// TugID取得処理
        /// </summary>
        /// <param name="path">TugIDファイルパス</param>
        /// <returns>0:成功 1:失敗</returns>
        public int ReadTugDBid(string path)
        {
            // Loads the tag table into TugIdrow. It returns 0 on success and 1 when the file
            // cannot be opened or read, or holds more records than the buffer.
            int nRet = 0;

            #region 開始ログ出力
            Platform.WriteLog(string.Format("ReadTugDBid() Start path=[{0}]", path));
            #endregion

            try
            {
                using TextFieldParser parser = new TextFieldParser(path, Encoding.GetEncoding("utf-8"));
                // Fields are split at commas. Lines that begin with ';' are treated as comments,
                // and the parser skips them.
                parser.TextFieldType = FieldType.Delimited;
                parser.SetDelimiters(",");
                parser.CommentTokens = new string[] { ";" };

                string[][] row;
                // Fixed buffer of 500 rows. A file with more records throws
                // IndexOutOfRangeException in the loop below; the catch turns that into a return
                // of 1 and leaves TugIdrow as it was.
                row = new string[500][];
                for (int i = 0; i < row.Length; i++)
                {
                    row[i] = new string[3];
                }
                int count = 0;

                while (!parser.EndOfData)
                {
                    // ReadFields returns an array sized to the fields on that line, which replaces
                    // the three-element placeholder. Rows can therefore differ in length.
                    row[count] = parser.ReadFields();
                    count += 1;
                }

                // TugIdrow is replaced only after the whole file was read, so a failed read keeps
                // the previous table, or null before the first success. The placeholder arrays
                // made below are overwritten by Array.Copy, which copies the row references.
                // Example: 120 data lines with comments between them give count 120 and a table of
                // exactly 120 rows.
                TugIdrow = new string[count][];
                for (int i = 0; i < TugIdrow.Length; i++)
                {
                    TugIdrow[i] = new string[3];
                }
                Array.Copy(row, TugIdrow, count);
            }
            catch (Exception ex)
            {
                Platform.WriteLog("ReadTugDBid() Error[" + ex.Message + "]", 1, true);
                nRet = 1;
            }

            #region 終了ログ出力
            Platform.WriteLog(string.Format("ReadTugDBid() End return[{0}]", nRet));
            #endregion

            return nRet;
        }
        #endregion

        #region フォルダーチェック
        /// <summary>
        /// Que格納Folderを確認し、存在しなければ生成する
        /// </summary>
        /// <returns></returns>
        private bool CheckFolder()
        {
            // Handles the request folder first, then the response folder. Existing folders are
            // emptied of files, and missing ones are created. The &= keeps false once a folder
            // fails while still handling the other one. An exception ends the loop and returns
            // false.
            Platform.WriteLog("CheckFolder() Start");

            bool result = true;
            List<string> folders = new List<string>();

            try
            {
                folders.Add(ScuReqFolder);
                folders.Add(ScuResFolder);

                for (int i = 0; i < folders.Count; i++)
                {
                    if (Directory.Exists(folders[i]))
                    {
                        result &= this.DeleteFiles(folders[i]);
                    }
                    else
                    {
                        result &= this.MakeFolders(folders[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                Platform.WriteLog(ex.Message, 1, true);
                result = false;
            }

            Platform.WriteLog(string.Format("CheckFolder() End return[{0}]", result));

            return result;
        }

        /// <summary>
        /// 指定したフォルダを生成する
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        private bool MakeFolders(string folder)
        {
            // Null or empty folder text returns false without touching the disk. CreateDirectory
            // also creates any missing parent folders.
            Platform.WriteLog(string.Format("MakeFolders() Start folder=[{0}]", folder));
            bool result = false;
            if (!(string.IsNullOrEmpty(folder)))
            {
                Directory.CreateDirectory(folder);
                result = true;
            }

            Platform.WriteLog(string.Format("MakeFolders() End return[{0}]", result));
            return result;
        }

        /// <summary>
        /// 指定したフォルダに格納されているファイルをすべて削除する
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        private bool DeleteFiles(string folder)
        {
            // Deletes only files directly inside the folder; subfolders and their content stay. A
            // failing delete throws to CheckFolder, which returns false. The result is true
            // whenever the loop finishes.
            Platform.WriteLog(string.Format("DeleteFiles() Start folder=[{0}]", folder));
            bool result = false;
            string[] fileNames = Directory.GetFiles(folder);
            for (int i = 0; i < fileNames.Length; i++)
            {
                File.Delete(fileNames[i]);
            }
            result = true;

            Platform.WriteLog(string.Format("DeleteFiles() End return[{0}]", result));
            return result;
        }
        #endregion

        #region DicomGWスタート
        /// <summary>
        /// DicomGWスタート
        /// </summary>
        /// <param name="DicomGwPath">DicomGwパス</param>
        /// <returns></returns>
        private bool DicomGWStart(string DicomGwPath)
        {
            #region 開始ログ出力
            Platform.WriteLog(string.Format("DicomGWStart() Start DicomGwPath=[{0}]", DicomGwPath));
            #endregion
            // Starts the executable with its own folder, taken from the full path, as working
            // directory. Any exception, including one from a null or invalid path, is swallowed
            // and gives false. On success the Process handle is kept in _h_process for Exist and
            // Terminate.
            bool result = false;

            try
            {
                ProcessStartInfo my_info = new ProcessStartInfo();
                my_info.WorkingDirectory = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(DicomGwPath));     // 作業フォルダ
                my_info.FileName = System.IO.Path.GetFullPath(DicomGwPath);      // 起動するアプリケーション

                _h_process = Process.Start(my_info);
                result = true;

            }
            catch
            {
            }

            #region 終了ログ出力
            Platform.WriteLog(string.Format("DicomGWStart() End return[{0}]", result));
            #endregion

            return result;
        }

        /// <summary>
        /// DicomGW終了
        /// </summary>
        private void DicomGWEnd()
        {
            #region 開始ログ出力
            // Asks DicomGW to stop by running the end helper, then waits up to _terminate_timeout
            // seconds while Exist reports it running. If it still runs after that, Terminate ends
            // it; otherwise any handle left is released. All exceptions are swallowed, so shutdown
            // never fails toward the caller.
            Platform.WriteLog("DicomGWEnd() Start");
            #endregion

            try
            {
                // --- 起動するアプリケーションの情報を設定
                ProcessStartInfo my_info = new ProcessStartInfo();
                my_info.WorkingDirectory = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(DicomGwEndexePath));     // 作業フォルダ
                my_info.FileName = System.IO.Path.GetFullPath(DicomGwEndexePath);      // 起動するアプリケーション

                // --- 「起動するアプリケーションの情報」のとおりに起動
                // A helper that cannot start still leaves the wait and the forced end below.
                try
                {
                    Process.Start(my_info);
                }
                catch (Exception ex)
                {
                    Platform.WriteLog(ex.Message, 1, true);
                }

                // --- 終了が確認されるまでチェック
                int nCnt = 0;
                // Example: a DicomGW that exits after 3 seconds ends this loop at nCnt 3. One that
                // never exits keeps it for 15 one-second sleeps, after which the check below
                // forces the end.
                while (Exist() && nCnt < _terminate_timeout)
                {
                    Thread.Sleep(1000);
                    nCnt++;
                }

                // --- もう一度、存在をチェック
                if (Exist())
                {
                    Platform.WriteLog("DicomGW process kill", 0, true);
                    // --- プロセスが残っていたら終了
                    Terminate();
                }

                else
                {
                    // Exist can still leave a handle here, for instance one found by name whose
                    // process has already exited. That handle is closed and released.
                    if (_h_process != null)
                    {
                        _h_process.Close();
                        _h_process.Dispose();
                        _h_process = null;
                    }
                }

            }
            catch
            {
            }

            #region 終了ログ出力
            Platform.WriteLog("DicomGWEnd() End");
            #endregion

        }
        #endregion

        #region この共有DLLを利用するプロセスが立ち上がっているかを返す
        ///<summary>この共有DLLを利用するプロセスが立ち上がっているかを返す</summary>
        /// <returns>true : 利用するプロセスが立ち上がっている、 false : 立ち上がっていない</returns>

        private bool Exist()
        {
            // A missing or exited handle is released first. It is then replaced by the first
            // running process whose name matches the DicomGW executable name without its
            // extension. A DicomGW started some other way is found and adopted this way.
            if (_h_process == null || _h_process.HasExited == true)
            {
                if (_h_process != null)
                {
                    _h_process.Close();
                    _h_process.Dispose();
                    _h_process = null;
                }

                // --- 「起動するアプリケーションの情報」を元に、他に起動したプロセスが存在しないか名前を元にチェック
                string p_name = System.IO.Path.GetFileNameWithoutExtension(DicomGwexePath);
                Process[] p_list = System.Diagnostics.Process.GetProcessesByName(p_name);

                // --- 既にあったらそれを利用
                if (p_list != null && p_list.Length > 0)
                    _h_process = p_list[0];
            }

            // HasExited throws for a process that this code may not inspect. That case is treated
            // as not running.
            try
            {
                if (_h_process == null)
                    return false;

                return !_h_process.HasExited;
            }

            catch
            {
                return false;
            }
        }
        #endregion

        #region この共有DLLを利用するプロセスが起動していれば終了させる
        /// <summary>この共有DLLを利用するプロセスが起動していれば終了させる</summary>
        /// <returns>true</returns>
        public virtual bool Terminate()
        {
            // A null handle counts as already ended. CloseMainWindow only asks the process to
            // close and returns false when it cannot send that request, for example when there is
            // no main window; Kill is used then. In both cases the handle is released without
            // waiting for the exit. A handle whose process already exited is kept as it is.
            if (_h_process == null)
                return true;

            if (_h_process.HasExited == false)
            {
                if (_h_process.CloseMainWindow() == false)
                    _h_process.Kill();

                _h_process.Close();
                _h_process.Dispose();
                _h_process = null;
            }
            return true;
        }
        #endregion

        #region MPPS送信
        /// <summary>
        /// MPPS送信処理
        /// </summary>
        /// <param name="strSopInstanceUid">ＩＮ－ＰＲＯＧＲＥＳＳＳＯＰインスタンスＵＩＤ</param>
        /// <param name="PatientStudy">MPPS送信テーブルキー</param>
        /// <param name="Type">MPPS送信種別</param>
        /// <param name="nRet">送信結果</param>
        /// <param name="nErrorCode">エラーコード</param>
        /// <param name="strErrorMessage">エラーメッセージ</param>
        /// <param name="strDetailMessage">詳細エラーメッセージ</param>
        /// <return>MPPS処理結果</return>
        public MppsFuncDaResult sendMPPS(out string strSopInstanceUid, DataSource PatientStudy,
                                          DataSource DetailCondision, MppsStatusType Type,
                                          out int nRet, out int nErrorCode, out string strErrorMessage, out string strDetailMessage)
        {
            #region 開始ログ出力
            // Builds one request tree, writes it, and waits for the reply. strSopInstanceUid is
            // the locally made UID when uid_flg_Affect is on, and otherwise the UID returned in
            // response tag 00001000. nRet is the StatusChk result (0, 1 or 2), 1 on a timeout or a
            // failed write, and 2 on an exception. nErrorCode is the response status as a number.
            Platform.WriteLog(string.Format("sendMPPS() Start [{0}]", Type.ToString()));
            #endregion

            #region 変数
            MppsFuncDaResult eRet = MppsFuncDaResult.SUCCESS;
            FileStream mppsreqfs = null;
            FileStream fs = null;

            // Mpps送信メッセージUID分け用フラグ
            bool uid_flg_Affect = (bAffectedSOPInstanceUID == "0" ? false : true);
            bool uid_flg_SOP = (bSOPInstanceUID == "0" ? false : true);

            // Each count is the number of tag table rows in one info group. Several of them size
            // the tag arrays of the matching groups below.
            int cnt_INFO_GROUP_ORD_INF = 0;
            int cnt_INFO_GROUP_IMG_ACQ = 0;
            int cnt_INFO_GROUP_PFM_PROTOCOL = 0;
            int cnt_INFO_GROUP_PFM_SERIES = 0;
            int cnt_INFO_GROUP_REF_IMG = 0;
            int cnt_INFO_GROUP_REF_NONIMG = 0;
            int cnt_INFO_GROUP_RAD_DOSE = 0;
            int cnt_INFO_GROUP_EXP_DOSE = 0;
            int cnt_INFO_GROUP_FILM_CONS = 0;
            int cnt_INFO_GROUP_FILM_INFO = 0;

            // Precondition: Start must have loaded TugIdrow. A null table throws here, before any
            // try block, so the exception reaches the caller of sendMPPS.
            int nLen_TugIdrow = TugIdrow.Length;

            string strKey = "";
            int nExpCount = 0;
            #endregion

            try
            {
                #region InfoGroupTagCount取得
                cnt_INFO_GROUP_ORD_INF = GetInfoGroupTagCount(TugIdrow, "ORD_INF");
                cnt_INFO_GROUP_IMG_ACQ = GetInfoGroupTagCount(TugIdrow, "IMG_ACQ");
                cnt_INFO_GROUP_PFM_PROTOCOL = GetInfoGroupTagCount(TugIdrow, "PFM_PROTOCOL");
                cnt_INFO_GROUP_PFM_SERIES = GetInfoGroupTagCount(TugIdrow, "PFM_SERIES");
                cnt_INFO_GROUP_REF_IMG = GetInfoGroupTagCount(TugIdrow, "REF_IMG");
                cnt_INFO_GROUP_REF_NONIMG = GetInfoGroupTagCount(TugIdrow, "REF_NONIMG");
                cnt_INFO_GROUP_RAD_DOSE = GetInfoGroupTagCount(TugIdrow, "RAD_DOSE");
                cnt_INFO_GROUP_EXP_DOSE = GetInfoGroupTagCount(TugIdrow, "EXP_DOSE");
                cnt_INFO_GROUP_FILM_CONS = GetInfoGroupTagCount(TugIdrow, "FILM_CONS");
                cnt_INFO_GROUP_FILM_INFO = GetInfoGroupTagCount(TugIdrow, "FILM_INFO");
                #endregion
            }
            catch (Exception ex)
            {
                Platform.WriteLog(ex.Message, 1, true);
            }

            #region 処理
            // The out parameters receive their defaults here. An exception below therefore still
            // returns empty strings and zero codes, apart from nRet, which the catch sets to 2.
            strKey = "";
            strSopInstanceUid = "";
            nRet = 0;
            nErrorCode = 0;
            strErrorMessage = "";
            strDetailMessage = "";

            int nPatientStudy = 0;

            try
            {
                #region 表示校正設定
                // Read on every call, from a path relative to the process's current folder. A
                // missing file, or CodeValueAdjust text other than true or false, throws and ends
                // the call with FAILURE and nRet 2.
                string Name = ".\\Platform\\Applications\\Plugins\\DataAccessors\\MppsDataAccessor\\CodeValueSetting.xml".Replace('\\', System.IO.Path.DirectorySeparatorChar);
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(CodeValueSetting));
                using System.IO.FileStream fs1 = new System.IO.FileStream(Name, System.IO.FileMode.Open);
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // DTD processing is prohibited and no resolver is set. The same readerSettings are
                // reused later to read the response file.
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;
                CodeValueSetting codeValueSetting = (CodeValueSetting)serializer.Deserialize(XmlReader.Create(fs1, readerSettings));
                CodeValueAdjust = codeValueSetting.CodeValueAdjust;
                bool CodeValueAdjustflg = Convert.ToBoolean(CodeValueAdjust);
                fs1.Close();
                #endregion

                #region SopClassUid作成
                // The second class UID and the second instance UID feed tags 00080016 and 00080018
                // of the create request. Both stay null unless both setting flags are on, and
                // their slots then stay empty.
                SopClassUidMake(uid_flg_Affect, uid_flg_SOP, out string strNcSopClassUid1, out string strNcSopClassUid2, out string strNsSopClassUid);
                #endregion

                #region SopInstanceUid作成
                SopInstanceUidMake(uid_flg_Affect, uid_flg_SOP, out string strNcSopInstanceUid, out string strNcSopInstanceUid2, out string strNsSopInstanceUid);
                // When uid_flg_Affect is off this starts as null, and the UID found in the
                // response replaces it later.
                strSopInstanceUid = strNcSopInstanceUid;
                #endregion

                #region キューファイル名作成
                // Example: a core of MppsScu_<stamp>_002_0_Request_0 gives the key
                // MppsScu_<stamp>_002_0_Response_0. The reply is expected under that key plus .txt
                // in ScuResFolder.
                string fileCore = MakeKeyword();
                strKey = fileCore.Replace("Request", "Response");
                #endregion

                #region MPPSリクエストRoot用のクラス生成
                QueueRoot reqroot = new QueueRoot();
                // Five group slots. Slot 0 is MPPS_REQ, 1 is IMG_ACQ, 2 is RAD_DOSE and 3 is
                // FILM_CONS, all filled below; slot 4 stays null.
                reqroot.InfoGroup = new InfoGroupClass[5];
                #endregion

                #region 撮影詳細情報ExposureConditionIndex利用
                // A null list leaves nExpCount at 0. That gives empty protocol, dose and film
                // lists below, and ExpIdxList is never indexed.
                List<DataSource> ExpIdxList = PatientStudy.GetDataSourceList("ExposureConditionIndex");
                if (ExpIdxList != null)
                {
                    nExpCount = ExpIdxList.Count;
                }
                #endregion

                #region InfoGroup[MPPS_REQ]
                // Slot i of this tagArray belongs to the i-th MPPS_REQ row of the table, in file
                // order. Every path below advances nPatientStudy once per MPPS_REQ row, and a slot
                // stays null when that row has nothing to send. A table with 30 MPPS_REQ rows
                // therefore yields 30 slots, some of them null.
                reqroot.InfoGroup[0] = new InfoGroupClass();
                cnt_INFO_GROUP_ORD_INF = GetInfoGroupTagCount(TugIdrow, "MPPS_REQ");
                reqroot.InfoGroup[0].tagArray = new tagClass[cnt_INFO_GROUP_ORD_INF];
                reqroot.InfoGroup[0].type = string.Copy("MPPS_REQ");


                nLen_TugIdrow = TugIdrow.Length;
                object val = default;
                object param1 = null;
                object param2 = null;
                object param3 = null;
                for (int nOuterLoop = 0; nOuterLoop < nLen_TugIdrow; nOuterLoop++)
                {
                    if (TugIdrow[nOuterLoop][INFO_GROUP_TAG_IDX] == "MPPS_REQ")
                    {
                        string strTag = TugIdrow[nOuterLoop][DICOM_TAG_IDX];

                        // These positions are indexes into the whole table, not into the MPPS_REQ
                        // rows, so they hold only while the table keeps its row order. A matching
                        // MPPS_REQ row still takes its slot and leaves it null.
                        if (nOuterLoop == 2 || nOuterLoop == 3 || nOuterLoop == 7 || nOuterLoop == 8
                            || nOuterLoop == 21)
                        {
                            // 送信対象データでない場合はデータ詰めをしない
                            nPatientStudy = nPatientStudy + 1;
                        }
                        else
                        {
                            // Tag 00000002 always receives the fixed SOP class UID from
                            // SopClassUidMake, for every message type.
                            if (strTag == "00000002")
                            {
                                if (null != strNcSopClassUid1)
                                {
                                    reqroot.InfoGroup[0].tagArray[nPatientStudy] = new tagClass();
                                    reqroot.InfoGroup[0].tagArray[nPatientStudy].tag = string.Copy(strNcSopClassUid1);
                                    reqroot.InfoGroup[0].tagArray[nPatientStudy].id = string.Copy(strTag);
                                    nPatientStudy = nPatientStudy + 1;
                                }
                            }
                            else if (strTag == "00001000")                                                                    // SOPInstanceUid
                            {
                                // The create message carries the locally made instance UID, which
                                // is null when uid_flg_Affect is off and then leaves the slot
                                // empty. Every other message type reuses the UID stored under
                                // GPPS0080.
                                if (Type == MppsStatusType.IN_PROGRESS)                             // 開始を送る場合
                                {
                                    if (strNcSopInstanceUid != null)
                                    {
                                        reqroot.InfoGroup[0].tagArray[nPatientStudy] = new tagClass();
                                        reqroot.InfoGroup[0].tagArray[nPatientStudy].tag = string.Copy(strNcSopInstanceUid);
                                        reqroot.InfoGroup[0].tagArray[nPatientStudy].id = string.Copy(strTag);
                                    }
                                }
                                else
                                {                                                                                               // 完了を送る場合
                                    val = PatientStudy.GetValue("GPPS0080");
                                    if (val != null)
                                    {
                                        reqroot.InfoGroup[0].tagArray[nPatientStudy] = new tagClass();
                                        reqroot.InfoGroup[0].tagArray[nPatientStudy].tag = (string)val;
                                        reqroot.InfoGroup[0].tagArray[nPatientStudy].id = string.Copy(strTag);
                                    }
                                }
                                nPatientStudy = nPatientStudy + 1;
                            }
                            else
                            {
                                // These three tags are handled for every message type. The date
                                // and time are parsed with DateTime.Parse, so a stored value that
                                // does not parse throws and ends the call with FAILURE and nRet 2.
                                // A null value is sent as an empty string.
                                if (strTag == "00400250" || strTag == "00400251" || strTag == "00400252")
                                {
                                    val = PatientStudy.GetValue(TugIdrow[nOuterLoop][DB_CODE_IDX]);

                                    if (strTag == "00400250")
                                    {
                                        reqroot.InfoGroup[0].tagArray[nPatientStudy] = new tagClass();
                                        string sValue = "";
                                        if (val != null)
                                        {
                                            sValue = DateTime.Parse(val.ToString()).ToString("yyyyMMdd");
                                        }
                                        reqroot.InfoGroup[0].tagArray[nPatientStudy].tag = sValue;
                                        reqroot.InfoGroup[0].tagArray[nPatientStudy].id = string.Copy(strTag);
                                    }
                                    else if (strTag == "00400251")
                                    {
                                        reqroot.InfoGroup[0].tagArray[nPatientStudy] = new tagClass();
                                        string sValue = "";
                                        if (val != null)
                                        {
                                            // Example: a stored value whose time is 14:05:09 gives
                                            // 140509.
                                            sValue = DateTime.Parse(val.ToString()).ToString("HHmmss");
                                        }
                                        reqroot.InfoGroup[0].tagArray[nPatientStudy].tag = sValue;
                                        reqroot.InfoGroup[0].tagArray[nPatientStudy].id = string.Copy(strTag);

                                    }
                                    else if (strTag == "00400252" && Type == MppsStatusType.MP_IS_COMPLETED)
                                    {
                                        // A completion message leaves the status slot empty; the
                                        // mpps_type in CommonInfo still names the kind of request.
                                        nPatientStudy = nPatientStudy + 1;
                                        continue;
                                    }

                                    if (strTag == "00400252")
                                    {
                                        reqroot.InfoGroup[0].tagArray[nPatientStudy] = new tagClass();
                                        // Drops the "MP_IS_" prefix of the enum name, so
                                        // MP_IS_DISCONTINUED and DISCONTINUED give "DISCONTINUED".
                                        // IN_PROGRESS is overwritten with "IN PROGRESS" below.
                                        reqroot.InfoGroup[0].tagArray[nPatientStudy].tag = Type.ToString().Replace("MP_IS_", "").ToUpper();
                                        if (Type == MppsStatusType.IN_PROGRESS)
                                        {
                                            reqroot.InfoGroup[0].tagArray[nPatientStudy].tag = "IN PROGRESS";
                                        }
                                        reqroot.InfoGroup[0].tagArray[nPatientStudy].id = string.Copy(strTag);
                                    }
                                }
                                else if (strTag == "0009100A" && Type == MppsStatusType.MP_IS_COMPLETED)
                                {
                                    // Only a completion message gets this tag, set to PENDING. For
                                    // other message types the row's slot stays null.
                                    reqroot.InfoGroup[0].tagArray[nPatientStudy] = new tagClass();
                                    reqroot.InfoGroup[0].tagArray[nPatientStudy].tag = string.Copy("PENDING");
                                    reqroot.InfoGroup[0].tagArray[nPatientStudy].id = string.Copy(strTag);
                                }
                                else if (Type == MppsStatusType.IN_PROGRESS)
                                {
                                    // 開始(N-CREATE送信)
                                    if (strTag == "00080016")
                                    {
                                        // SOPClassUID
                                        if (null != strNcSopClassUid2)
                                        {
                                            reqroot.InfoGroup[0].tagArray[nPatientStudy] = new tagClass();
                                            reqroot.InfoGroup[0].tagArray[nPatientStudy].tag = string.Copy(strNcSopClassUid2);
                                            reqroot.InfoGroup[0].tagArray[nPatientStudy].id = string.Copy(strTag);
                                        }
                                        // Rows that end in continue advance nPatientStudy
                                        // themselves, because the shared increment at the end of
                                        // the outer else is skipped for them.
                                        nPatientStudy = nPatientStudy + 1;
                                        continue;
                                    }
                                    else if (strTag == "00080018")
                                    {
                                        // SOPInstanceUID
                                        if (null != strNcSopInstanceUid2)
                                        {
                                            reqroot.InfoGroup[0].tagArray[nPatientStudy] = new tagClass();
                                            reqroot.InfoGroup[0].tagArray[nPatientStudy].tag = string.Copy(strNcSopInstanceUid2);
                                            reqroot.InfoGroup[0].tagArray[nPatientStudy].id = string.Copy(strTag);
                                        }
                                        nPatientStudy = nPatientStudy + 1;
                                        continue;
                                    }
                                    else if (strTag == "00100010")
                                    {
                                        //0010.0010  アルファベット姓=かな姓=漢字姓
                                        val = PatientStudy.GetValue(TugIdrow[nOuterLoop][DB_CODE_IDX]);
                                        // Example: val "A^B" with both other names null gives
                                        // "A^B==", because a null string concatenates as empty.
                                        // When all three are null, only the id is set and the tag
                                        // text stays null.
                                        object AlphaMei = PatientStudy.GetValue("GPPS0034");
                                        object KanjiMei = PatientStudy.GetValue("GPPS0035");
                                        reqroot.InfoGroup[0].tagArray[nPatientStudy] = new tagClass();
                                        reqroot.InfoGroup[0].tagArray[nPatientStudy].id = string.Copy(strTag);
                                        if (val == null && AlphaMei == null && KanjiMei == null)
                                        {
                                        }
                                        else
                                        {

                                            reqroot.InfoGroup[0].tagArray[nPatientStudy].tag = string.Copy((string)val + "=" + (string)AlphaMei + "=" + (string)KanjiMei);
                                        }
                                        nPatientStudy = nPatientStudy + 1;
                                        continue;
                                    }
                                    else
                                    {
                                        val = PatientStudy.GetValue(TugIdrow[nOuterLoop][DB_CODE_IDX]);

                                        if (null == val)
                                        {
                                            // The defaults are set before the filter below, so
                                            // these two tags are always sent in a create message.
                                            if (strTag == "00400241")           //0040.0241
                                            {
                                                val = "DEFAULT_AE";
                                            }
                                            else if (strTag == "00400253")      //0040.0253
                                            {
                                                val = "1";
                                            }
                                        }

                                        // A missing value drops the tag from the message, except
                                        // for the listed tags, which are still sent. 00400254 and
                                        // 00400255 get fixed texts, and the others get an empty
                                        // string from Convert.ToString(null). A missing birth date
                                        // is filtered out here, so its parse below never sees
                                        // null.
                                        if (val == null && strTag != "00100020" && strTag != "00100040" &&
                                            strTag != "00400242" && strTag != "00400243" && strTag != "00400254" &&     //0040.0242、0040.0243、0040.0254
                                            strTag != "00400255")                                                        //0040.0255
                                        {
                                            // nothing
                                        }
                                        else
                                        {
                                            // 開始処理(SG)
                                            if (strTag == "00100030")
                                            {
                                                // PATIENT_BIRTH_DATE
                                                reqroot.InfoGroup[0].tagArray[nPatientStudy] = new tagClass();
                                                // A birth date that does not parse throws here and
                                                // ends the call with FAILURE and nRet 2.
                                                string sValue = DateTime.Parse(val.ToString()).ToString("yyyyMMdd");
                                                reqroot.InfoGroup[0].tagArray[nPatientStudy].tag = sValue;
                                                reqroot.InfoGroup[0].tagArray[nPatientStudy].id = string.Copy(strTag);
                                            }
                                            else if (strTag == "00400244")
                                            {
                                                // START_DATE
                                                if (val != null)
                                                {
                                                    reqroot.InfoGroup[0].tagArray[nPatientStudy] = new tagClass();
                                                    DateTime sValue = DateTime.MinValue;
                                                    // A TryParse failure leaves DateTime.MinValue, so
                                                    // the date is sent as 00010101; in the time branch
                                                    // below it becomes 000000.
                                                    DateTime.TryParse(val.ToString(), out sValue);
                                                    reqroot.InfoGroup[0].tagArray[nPatientStudy].tag = sValue.ToString("yyyyMMdd");
                                                    reqroot.InfoGroup[0].tagArray[nPatientStudy].id = string.Copy(strTag);
                                                }
                                            }
                                            else if (strTag == "00400245")
                                            {
                                                // START_TIME
                                                if (val != null)
                                                {
                                                    reqroot.InfoGroup[0].tagArray[nPatientStudy] = new tagClass();
                                                    DateTime sValue = DateTime.MinValue;
                                                    DateTime.TryParse(val.ToString(), out sValue);
                                                    reqroot.InfoGroup[0].tagArray[nPatientStudy].tag = sValue.ToString("HHmmss");
                                                    reqroot.InfoGroup[0].tagArray[nPatientStudy].id = string.Copy(strTag);
                                                }
                                            }
                                            else if (strTag == "00400254" && val == null)
                                            {
                                                // STEP_DESCRIPTION データがnullの場合は固定値
                                                reqroot.InfoGroup[0].tagArray[nPatientStudy] = new tagClass();
                                                reqroot.InfoGroup[0].tagArray[nPatientStudy].tag = "STEP_DESCRIPTION";
                                                reqroot.InfoGroup[0].tagArray[nPatientStudy].id = strTag;
                                            }
                                            else if (strTag == "00400255" && val == null)
                                            {
                                                // TYPE_DESCRIPTION データがnullの場合は固定値
                                                reqroot.InfoGroup[0].tagArray[nPatientStudy] = new tagClass();
                                                reqroot.InfoGroup[0].tagArray[nPatientStudy].tag = "TYPE_DESCRIPTION";
                                                reqroot.InfoGroup[0].tagArray[nPatientStudy].id = strTag;
                                            }
                                            else
                                            {
                                                // 通常処理
                                                reqroot.InfoGroup[0].tagArray[nPatientStudy] = new tagClass();
                                                reqroot.InfoGroup[0].tagArray[nPatientStudy].tag = Convert.ToString(val);
                                                reqroot.InfoGroup[0].tagArray[nPatientStudy].id = strTag;
                                            }
                                        }
                                    }
                                }
                                // Shared advance for every MPPS_REQ row that did not continue
                                // above, including rows left empty for message types other than
                                // create.
                                nPatientStudy = nPatientStudy + 1;
                            }
                        }
                    }
                }
                #endregion

                #region InfoGroup[ORD_INF]
                // Nested group array of three, of which only entry 0 (ORD_INF) is filled. Its
                // single slot carries the order file path from GSPS0011 and stays null when that
                // value is missing.
                reqroot.InfoGroup[0].InfoGroup = new InfoGroupClass[3];  //1つ目はORD_INF
                nPatientStudy = 0;
                if (reqroot.InfoGroup[0].InfoGroup != null)
                {
                    reqroot.InfoGroup[0].InfoGroup[0] = new InfoGroupClass();
                    reqroot.InfoGroup[0].InfoGroup[0].tagArray = new tagClass[1];
                    reqroot.InfoGroup[0].InfoGroup[0].type = string.Copy("ORD_INF");

                    object OrderFilePath = PatientStudy.GetValue("GSPS0011");
                    if (OrderFilePath != null)
                    {
                        reqroot.InfoGroup[0].InfoGroup[0].tagArray[0] = new tagClass();
                        reqroot.InfoGroup[0].InfoGroup[0].tagArray[0].tag = string.Copy((string)OrderFilePath);
                        reqroot.InfoGroup[0].InfoGroup[0].tagArray[0].id = string.Copy("OrderFilePath");
                    }
                    nPatientStudy++;
                }
                #endregion

                #region 画像情報
                InfoGroupClass imgacqInfo = null;
                nPatientStudy = 0;
                reqroot.InfoGroup[1] = new InfoGroupClass();                              //2つ目はIMG_ACQ
                imgacqInfo = reqroot.InfoGroup[1];
                // Room for two IMG_ACQ rows. A table with more IMG_ACQ rows throws
                // IndexOutOfRangeException during a create message. Other message types break out
                // of the loop at once and send both slots as null.
                imgacqInfo.tagArray = new tagClass[2];
                imgacqInfo.type = string.Copy("IMG_ACQ");
                int nGroupOuterLoop;

                #region Dicom ModalityTag情報の取得
                for (nGroupOuterLoop = 0; nGroupOuterLoop < nLen_TugIdrow; nGroupOuterLoop++)
                {
                    if (Type != MppsStatusType.IN_PROGRESS)
                        break;

                    if (TugIdrow[nGroupOuterLoop][INFO_GROUP_TAG_IDX] == "IMG_ACQ")
                    {
                        val = PatientStudy.GetValue(TugIdrow[nGroupOuterLoop][DB_CODE_IDX]);
                        // A missing modality falls back to the Modality setting, and then to an
                        // empty string.
                        if (TugIdrow[nGroupOuterLoop][DICOM_TAG_IDX] == "00080060" && val == null)
                        {
                            if (Modality == null)
                                val = string.Copy("");
                            else
                                val = Modality;
                        }

                        if (val == null)
                        {
                            imgacqInfo.tagArray[nPatientStudy] = new tagClass();
                            imgacqInfo.tagArray[nPatientStudy].tag = string.Copy("");
                            imgacqInfo.tagArray[nPatientStudy].id = string.Copy(TugIdrow[nGroupOuterLoop][DICOM_TAG_IDX]);
                        }
                        else
                        {
                            imgacqInfo.tagArray[nPatientStudy] = new tagClass();
                            // The cast requires the stored value to be a string; any other type
                            // throws InvalidCastException and ends the call with FAILURE.
                            imgacqInfo.tagArray[nPatientStudy].tag = string.Copy((string)val);
                            imgacqInfo.tagArray[nPatientStudy].id = string.Copy(TugIdrow[nGroupOuterLoop][DICOM_TAG_IDX]);
                        }
                        nPatientStudy++;
                    }
                }
                #endregion

                #region PRTCOLInfo情報の取得
                InfoGroupClass prtcolInfo = null;
                // Two nested groups under IMG_ACQ: PFM_PROTOCOL in slot 0 here and PFM_SERIES in
                // slot 1 below.
                imgacqInfo.InfoGroup = new InfoGroupClass[2];
                nPatientStudy = 0;

                if (imgacqInfo.InfoGroup != null)
                {
                    imgacqInfo.InfoGroup[0] = new InfoGroupClass();
                    prtcolInfo = imgacqInfo.InfoGroup[0];
                    prtcolInfo.tagArray = new tagClass[1];
                    prtcolInfo.type = string.Copy("PFM_PROTOCOL");
                    prtcolInfo.tagArray[0] = new tagClass();
                    prtcolInfo.tagArray[0].id = string.Copy("00400260");
                    prtcolInfo.tagArray[0].type = string.Copy("SQ");

                    // ExpIdxDataList keeps the first taken exposure for each distinct GPCS0001
                    // value, in list order. Example: taken exposures with GPCS0001 P1, P1 and P2
                    // give two entries, P1 from position 0 and P2 from position 2.
                    List<DataSource> ExpIdxDataList = new List<DataSource>();

                    // Sized by all exposures, taken or not. Items that no protocol writes stay
                    // null.
                    prtcolInfo.tagArray[0].itemListArray = new itemListClass[nExpCount];

                    Dictionary<string, string> protocolnameDic = new Dictionary<string, string>();
                    for (int i = 0; i < nExpCount; i++)
                    {
                        ExposureConditionIndex exposureConditionIndex1 = ExpIdxList[i] as ExposureConditionIndex;
                        // Exposures not yet taken are ignored when collecting the protocols.
                        if (exposureConditionIndex1.IsTakenPicture == false)
                            continue;
                        if (ExpIdxList[i].GetValue("GPCS0001") != null)
                        {
                            if (false == protocolnameDic.ContainsKey(ExpIdxList[i].GetValue("GPCS0001").ToString()))
                            {
                                protocolnameDic[ExpIdxList[i].GetValue("GPCS0001").ToString()] = ExpIdxList[i].GetValue("GPCS0001").ToString();
                                ExpIdxDataList.Add(ExpIdxList[i]);
                            }
                        }
                    }

                    for (int k = 0; k < ExpIdxDataList.Count; k++)
                    {
                        val = ExpIdxDataList[k].GetValue("GPCS0007");
                        int modificationFlag = 0;
                        // A missing or non-numeric GPCS0007 parses to 0, so that protocol takes
                        // the unchanged branch.
                        int.TryParse(Convert.ToString(val), out modificationFlag);
                        // 変更ありの場合
                        if (val != null && modificationFlag != 0)
                        {
                            Platform.WriteLog(string.Format("MODIFICATION_FLAG=[{0}]", val));

                            // For a changed protocol, every exposure sharing its GPCS0001, taken
                            // or not, is looked up by GEPK0003 in the RIS table. The item is
                            // written at the exposure's own position i in the full list, not at k.
                            param1 = ExpIdxDataList[k].GetValue("GPCS0001");
                            for (int i = 0; i < ExpIdxList.Count; i++)
                            {
                                if (object.Equals(ExpIdxList[i].GetValue("GPCS0001"), param1))
                                {
                                    param2 = ExpIdxList[i].GetValue("GEPK0003");

                                    // 対象項目のみに絞る
                                    for (int j = 0; j < RisMwm2ExpDicomrow.Length; j++)
                                    {
                                        // Matches column 4 of the table against the exposure's
                                        // GEPK0003. Only rows with exactly five fields qualify,
                                        // and the first match wins.
                                        if (RisMwm2ExpDicomrow[j].Length > 4 && (string)param2 == RisMwm2ExpDicomrow[j][4] && RisMwm2ExpDicomrow[j].Length < 6) // 長さが6未満の行のみ対象
                                        {
                                            // Column 1 goes to 00080100, column 0 to 00080102 and
                                            // column 2 to 00080104. A null column leaves its slot
                                            // empty, and the break keeps only the first matching
                                            // row.
                                            prtcolInfo.tagArray[0].itemListArray[i] = new itemListClass();
                                            prtcolInfo.tagArray[0].itemListArray[i].tagArray = new tagClass[3];

                                            if (RisMwm2ExpDicomrow[j][1] != null)
                                            {
                                                prtcolInfo.tagArray[0].itemListArray[i].tagArray[1] = new tagClass();
                                                prtcolInfo.tagArray[0].itemListArray[i].tagArray[1].tag = string.Copy(RisMwm2ExpDicomrow[j][1]);

                                                // 左右表示修正（はじまりの１６シリーズ番号が左右の区別、１６文字は制限する
                                                if (prtcolInfo.tagArray[0].itemListArray[i].tagArray[1].tag.Length > 16)
                                                {

                                                    // Example: with CodeValueAdjust true, a 20-character
                                                    // code keeps its first 16 characters. With false, it
                                                    // is sent whole.
                                                    if (true == CodeValueAdjustflg)
                                                    {
                                                        // 1列目は２番と３番訳されるので、１列目は１６文字制限

                                                        prtcolInfo.tagArray[0].itemListArray[i].tagArray[1].tag = prtcolInfo.tagArray[0].itemListArray[i].tagArray[1].tag.Remove(16);
                                                    }
                                                }

                                                prtcolInfo.tagArray[0].itemListArray[i].tagArray[1].id = string.Copy("00080100");
                                            }
                                            if (RisMwm2ExpDicomrow[j][0] != null)
                                            {
                                                prtcolInfo.tagArray[0].itemListArray[i].tagArray[0] = new tagClass();
                                                prtcolInfo.tagArray[0].itemListArray[i].tagArray[0].tag = string.Copy(RisMwm2ExpDicomrow[j][0]);
                                                prtcolInfo.tagArray[0].itemListArray[i].tagArray[0].id = string.Copy("00080102");
                                            }
                                            if (RisMwm2ExpDicomrow[j][2] != null)
                                            {
                                                prtcolInfo.tagArray[0].itemListArray[i].tagArray[2] = new tagClass();
                                                prtcolInfo.tagArray[0].itemListArray[i].tagArray[2].tag = string.Copy(RisMwm2ExpDicomrow[j][2]);
                                                prtcolInfo.tagArray[0].itemListArray[i].tagArray[2].id = string.Copy("00080104");
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // 変更情報なしの場合
                        else
                        {
                            // Unchanged protocols are written at index k, packed in the order
                            // 00080100, 00080102, 00080104, with missing values skipped. Positions
                            // shift when a value is absent. Example: GPCS0003 missing and GPCS0006
                            // set puts 00080102 in slot 0.
                            prtcolInfo.tagArray[0].itemListArray[k] = new itemListClass();
                            prtcolInfo.tagArray[0].itemListArray[k].tagArray = new tagClass[3];
                            nPatientStudy = 0;
                            if (ExpIdxDataList[k].GetValue("GPCS0003") != null)
                            {
                                prtcolInfo.tagArray[0].itemListArray[k].tagArray[nPatientStudy] = new tagClass();
                                prtcolInfo.tagArray[0].itemListArray[k].tagArray[nPatientStudy].id = "00080100";

                                // GPCS0003 must hold a string for this cast. The 16-character cut
                                // below follows the same rule as the changed branch.
                                prtcolInfo.tagArray[0].itemListArray[k].tagArray[nPatientStudy].tag = (string)ExpIdxDataList[k].GetValue("GPCS0003");

                                // 左右表示修正（はじまりの１６シリーズ番号が左右の区別、１６文字は制限する
                                if (prtcolInfo.tagArray[0].itemListArray[k].tagArray[nPatientStudy].tag.Length > 16)
                                {

                                    if (true == CodeValueAdjustflg)
                                    {
                                        // 1列目は２番と３番訳されるので、１列目は１６文字制限

                                        prtcolInfo.tagArray[0].itemListArray[k].tagArray[nPatientStudy].tag = prtcolInfo.tagArray[0].itemListArray[k].tagArray[nPatientStudy].tag.Remove(16);
                                    }
                                }

                                nPatientStudy++;
                            }
                            if (ExpIdxDataList[k].GetValue("GPCS0006") != null)
                            {
                                prtcolInfo.tagArray[0].itemListArray[k].tagArray[nPatientStudy] = new tagClass();
                                prtcolInfo.tagArray[0].itemListArray[k].tagArray[nPatientStudy].id = "00080102";
                                prtcolInfo.tagArray[0].itemListArray[k].tagArray[nPatientStudy].tag = (string)ExpIdxDataList[k].GetValue("GPCS0006");
                                nPatientStudy++;
                            }
                            if (ExpIdxDataList[k].GetValue("GPCS0004") != null)
                            {
                                prtcolInfo.tagArray[0].itemListArray[k].tagArray[nPatientStudy] = new tagClass();
                                prtcolInfo.tagArray[0].itemListArray[k].tagArray[nPatientStudy].id = "00080104";
                                prtcolInfo.tagArray[0].itemListArray[k].tagArray[nPatientStudy].tag = (string)ExpIdxDataList[k].GetValue("GPCS0004");
                                nPatientStudy++;
                            }

                        }

                    }
                    nPatientStudy += 3;
                }
                #endregion

                #region Series情報の取得
                //series情報取得

                InfoGroupClass seriesInfo = null;

                nPatientStudy = 0;
                imgacqInfo.InfoGroup[1] = new InfoGroupClass();
                seriesInfo = imgacqInfo.InfoGroup[1];
                seriesInfo.tagArray = new tagClass[1];
                seriesInfo.type = string.Copy("PFM_SERIES");
                seriesInfo.tagArray[0] = new tagClass();
                seriesInfo.tagArray[0].id = string.Copy("00400340");
                seriesInfo.tagArray[0].type = string.Copy("SQ");

                List<DataSource> dataSourceList = new List<DataSource>();
                #region 中止送信はシリーズ情報空白送信
                // Only MP_IS_DISCONTINUED sends the series list without items, leaving
                // itemListArray null. DISCONTINUED still fills it.
                if (Type != MppsStatusType.MP_IS_DISCONTINUED)
                {
                    int nData = 0;
                    dataSourceList = PatientStudy.GetDataSourceList("Series");
                    if (dataSourceList != null)
                    {
                        nData = dataSourceList.Count;
                    }
                    
                    seriesInfo.tagArray[0].itemListArray = new itemListClass[nData];

                    for(int series = 0; series<nData;series++)
                    {
                        nPatientStudy = 0;
                        seriesInfo.tagArray[0].itemListArray[series] = new itemListClass();
                        // One slot per PFM_SERIES row, plus one for the 00081140 referenced image
                        // sequence that is added when ShotDetailInfoSendFlg is on.
                        seriesInfo.tagArray[0].itemListArray[series].tagArray = new tagClass[cnt_INFO_GROUP_PFM_SERIES+1];
                        // PNFLG and PNFLGSTU let each of the two name tags be written once per
                        // series. A repeated table row for the same tag is skipped without taking
                        // a slot.
                        bool PNFLG = false;
                        bool PNFLGSTU = false;
                        #region Dicom Tag情報の取得
                        for (nGroupOuterLoop = 0; nGroupOuterLoop < nLen_TugIdrow; nGroupOuterLoop++)
                        {
                            if (TugIdrow[nGroupOuterLoop][INFO_GROUP_TAG_IDX] == "PFM_SERIES")
                            {

                                val = dataSourceList[series].GetValue(TugIdrow[nGroupOuterLoop][DB_CODE_IDX]);

                                if (TugIdrow[nGroupOuterLoop][DICOM_TAG_IDX] == "00081050")
                                {
                                    if (PNFLG == false)
                                    {
                                        // The three GPSE values are joined by CreatePNToQueFile.
                                        // Three empty texts give "==", which is sent as an empty
                                        // string. Three nulls skip the join and leave the text
                                        // null with only the id set.
                                        param1 = dataSourceList[series].GetValue("GPSE0015");
                                        param2 = dataSourceList[series].GetValue("GPSE0016");
                                        param3 = dataSourceList[series].GetValue("GPSE0017");

                                        seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy] = new tagClass();
                                        seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy].id = string.Copy(TugIdrow[nGroupOuterLoop][DICOM_TAG_IDX]);
                                        if (param1 == null && param2 == null && param3 == null)
                                        {
                                            //nothing
                                        }
                                        else
                                        {
                                            seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy].tag =
                                                 CreatePNToQueFile(Convert.ToString(param1), Convert.ToString(param2), Convert.ToString(param3));

                                            if (seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy].tag == "==")
                                            {
                                                seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy].tag = "";
                                            }
                                        }
                                        nPatientStudy = nPatientStudy + 1;
                                        PNFLG = true;
                                    }
                                }
                                else if (TugIdrow[nGroupOuterLoop][DICOM_TAG_IDX] == "00081070")
                                {
                                    if (PNFLGSTU == false)
                                    {
                                        param1 = dataSourceList[series].GetValue("GPSE0012");
                                        param2 = dataSourceList[series].GetValue("GPSE0013");
                                        param3 = dataSourceList[series].GetValue("GPSE0014");

                                        seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy] = new tagClass();
                                        seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy].id = string.Copy(TugIdrow[nGroupOuterLoop][DICOM_TAG_IDX]);
                                        if (param1 == null && param2 == null && param3 == null)
                                        {
                                            //nothing
                                        }
                                        else
                                        {
                                            seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy].tag =
                                                 CreatePNToQueFile(Convert.ToString(param1), Convert.ToString(param2), Convert.ToString(param3));

                                            if (seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy].tag == "==")
                                            {
                                                seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy].tag = "";
                                            }
                                        }
                                        nPatientStudy = nPatientStudy + 1;
                                        PNFLGSTU = true;
                                    }

                                }
                                else
                                {
                                    // A missing protocol name or series description gets a fixed
                                    // placeholder text. 00080054 always takes GPPS0004 from the
                                    // study, not from the series. Any other row is sent as text,
                                    // empty when the value is null.
                                    if (TugIdrow[nGroupOuterLoop][DICOM_TAG_IDX] == "00181030" && val == null)
                                    {
                                        seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy] = new tagClass();
                                        seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy].tag = "Protocol Name";
                                        seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy].id = TugIdrow[nGroupOuterLoop][DICOM_TAG_IDX];
                                    }
                                    else if (TugIdrow[nGroupOuterLoop][DICOM_TAG_IDX] == "0008103E" && val == null)
                                    {
                                        seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy] = new tagClass();
                                        seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy].tag = "Series Description";
                                        seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy].id = TugIdrow[nGroupOuterLoop][DICOM_TAG_IDX];
                                    }
                                    else if (TugIdrow[nGroupOuterLoop][DICOM_TAG_IDX] == "00080054" )
                                    {
                                        seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy] = new tagClass();
                                        seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy].tag = Convert.ToString(PatientStudy.GetValue("GPPS0004"));
                                        seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy].id = TugIdrow[nGroupOuterLoop][DICOM_TAG_IDX];
                                    }
                                    else
                                    {
                                        seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy] = new tagClass();
                                        seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy].tag = Convert.ToString(val);
                                        seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy].id = string.Copy(TugIdrow[nGroupOuterLoop][DICOM_TAG_IDX]);
                                    }
                                    nPatientStudy = nPatientStudy + 1;
                                }
                            }
                        }
                        #endregion

                        #region ShotDetailInfoSendFlg情報の取得
                        if (ShotDetailInfoSendFlg == true)
                        {
                            seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy] = new tagClass();
                            seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy].id = string.Copy("00081140");
                            seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy].type = string.Copy("SQ");
                            int nTempCnt1 = 0;
                            // Each referenced image item comes from one exposure index in this
                            // series' expIndexList, which is read through the Series type.
                            Series tempSeriesModule = dataSourceList[series] as Series;
                            ExposureConditionIndex exposureConditionIndex;
                            int nExpIndexCount = 0;
                            if (tempSeriesModule.expIndexList != null)
                            {
                                nExpIndexCount = tempSeriesModule.expIndexList.Count;
                            }
                            // Sized by all of the series' exposure indexes. Items stay null for
                            // exposures not taken, and for every exposure when the message type is
                            // not IN_PROGRESS, DISCONTINUED or MP_IS_DISCONTINUED.
                            seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy].itemListArray = new itemListClass[nExpIndexCount];

                            for (int nExpIdx = 0; nExpIdx < nExpIndexCount; nExpIdx++)
                            {
                                exposureConditionIndex = tempSeriesModule.expIndexList[nExpIdx] as ExposureConditionIndex;

                                if (exposureConditionIndex.IsTakenPicture == false)
                                {
                                    continue;
                                }
                                nTempCnt1 = 0;
                                //　開始・中止・完了
                                if (!(Type == MppsStatusType.IN_PROGRESS || Type == MppsStatusType.DISCONTINUED || Type == MppsStatusType.MP_IS_DISCONTINUED))
                                {
                                    break;
                                }
                                seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy].itemListArray[nExpIdx] = new itemListClass();
                                // Slots follow the REF_IMG rows in table order. 00081150 always
                                // gets the fixed class UID text. Other rows copy their string
                                // value or stay null, and nTempCnt1 advances for every REF_IMG row
                                // either way.
                                seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy].itemListArray[nExpIdx].tagArray = new tagClass[cnt_INFO_GROUP_REF_IMG];

                                for (int nInnerLoop = 0; nInnerLoop < nLen_TugIdrow; nInnerLoop++)
                                {
                                    if (Type == MppsStatusType.IN_PROGRESS || Type == MppsStatusType.DISCONTINUED || Type == MppsStatusType.MP_IS_DISCONTINUED)
                                    {
                                        if (TugIdrow[nInnerLoop][INFO_GROUP_TAG_IDX] == "REF_IMG")
                                        {
                                            val = tempSeriesModule.expIndexList[nExpIdx].GetValue(TugIdrow[nInnerLoop][DB_CODE_IDX]);
                                            if (TugIdrow[nInnerLoop][DICOM_TAG_IDX] == "00081150")
                                            {

                                                seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy].itemListArray[nExpIdx].tagArray[nTempCnt1] = new tagClass();
                                                seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy].itemListArray[nExpIdx].tagArray[nTempCnt1].tag = "1.2.840.10008.5.1.4.1.1.1.1";
                                                seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy].itemListArray[nExpIdx].tagArray[nTempCnt1].id = string.Copy(TugIdrow[nInnerLoop][DICOM_TAG_IDX]);
                                            }
                                            else
                                            {
                                                if (val != null)
                                                {
                                                    seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy].itemListArray[nExpIdx].tagArray[nTempCnt1] = new tagClass();
                                                    seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy].itemListArray[nExpIdx].tagArray[nTempCnt1].tag = string.Copy((string)val);
                                                    seriesInfo.tagArray[0].itemListArray[series].tagArray[nPatientStudy].itemListArray[nExpIdx].tagArray[nTempCnt1].id = string.Copy(TugIdrow[nInnerLoop][DICOM_TAG_IDX]);
                                                }
                                            }
                                            nTempCnt1 = nTempCnt1 + 1;
                                        }
                                    }
                                    else
                                    { break; }

                                }
                            }
                        }
                        #endregion

                    }

                    nPatientStudy = 0;
                }
                #endregion

                #endregion

                #endregion

                #region InfoGroup[RAD_DOSE]

                InfoGroupClass radDoseInfo = null;
                //3つ目はRAD_DOSE
                reqroot.InfoGroup[2] = new InfoGroupClass();
                nPatientStudy = 0;
                radDoseInfo = reqroot.InfoGroup[2];
                // One slot per RAD_DOSE row, plus one for the 0040030E exposure sequence written
                // after the loop.
                radDoseInfo.tagArray = new tagClass[cnt_INFO_GROUP_RAD_DOSE + 1];
                radDoseInfo.type = string.Copy("RAD_DOSE");

                if (ShotDetailInfoSendFlg == true)
                {
                    if (nExpCount > 0)
                    {
                        // Only the first detail of the first exposure feeds the RAD_DOSE tags,
                        // whether or not that exposure was taken.
                        List<DataSource> ExposureConditionDetailList = ExpIdxList[0].GetDataSourceList("ExposureConditionDetail");

                        if (ExposureConditionDetailList != null && ExposureConditionDetailList.Count > 0)
                        {
                            ExposureConditionDetail exposureConditionDetail =
                                ExposureConditionDetailList[0] as ExposureConditionDetail;

                            #region Dicom情報の取得
                            for (nGroupOuterLoop = 0; nGroupOuterLoop < nLen_TugIdrow; nGroupOuterLoop++)
                            {
                                // Discontinue messages skip every RAD_DOSE row but advance by one
                                // first. The exposure sequence then lands in slot 1, and slot 0
                                // stays null.
                                if (Type == MppsStatusType.DISCONTINUED || Type == MppsStatusType.MP_IS_DISCONTINUED)
                                {
                                    nPatientStudy++;
                                    break;
                                }

                                // In a create message, every row with tag 00400301, whatever its
                                // group, reserves a slot that stays empty. Other message types
                                // send the exposure count there instead.
                                if (Type == MppsStatusType.IN_PROGRESS && TugIdrow[nGroupOuterLoop][DICOM_TAG_IDX] == "00400301")
                                {
                                    nPatientStudy++;
                                    continue;
                                }

                                if (TugIdrow[nGroupOuterLoop][INFO_GROUP_TAG_IDX] == "RAD_DOSE")
                                {
                                    val = ExposureConditionDetailList[0].GetValue(TugIdrow[nGroupOuterLoop][DB_CODE_IDX]);
                                    if (TugIdrow[nGroupOuterLoop][DICOM_TAG_IDX] == "00181110")
                                    {
                                        // Numeric values of 0 count as absent here and in the
                                        // 00400306 branch, and they leave the slot empty.
                                        if (exposureConditionDetail.EXIexpdst1 != 0)
                                        {
                                            radDoseInfo.tagArray[nPatientStudy] = new tagClass();
                                            radDoseInfo.tagArray[nPatientStudy].tag = Convert.ToString(exposureConditionDetail.EXIexpdst1);
                                            radDoseInfo.tagArray[nPatientStudy].id = TugIdrow[nGroupOuterLoop][DICOM_TAG_IDX];
                                        }
                                    }
                                    else if (TugIdrow[nGroupOuterLoop][DICOM_TAG_IDX] == "00400306")
                                    {
                                        if (exposureConditionDetail.EXXInFaceDistance != 0)
                                        {
                                            radDoseInfo.tagArray[nPatientStudy] = new tagClass();
                                            radDoseInfo.tagArray[nPatientStudy].tag = Convert.ToString(exposureConditionDetail.EXXInFaceDistance);
                                            radDoseInfo.tagArray[nPatientStudy].id = TugIdrow[nGroupOuterLoop][DICOM_TAG_IDX];
                                        }
                                    }
                                    else if (TugIdrow[nGroupOuterLoop][DICOM_TAG_IDX] == "00400301")
                                    {
                                        radDoseInfo.tagArray[nPatientStudy] = new tagClass();
                                        radDoseInfo.tagArray[nPatientStudy].tag = Convert.ToString(nExpCount);
                                        radDoseInfo.tagArray[nPatientStudy].id = TugIdrow[nGroupOuterLoop][DICOM_TAG_IDX];
                                    }
                                    else
                                    {
                                        if (val != null)
                                        {
                                            radDoseInfo.tagArray[nPatientStudy] = new tagClass();
                                            radDoseInfo.tagArray[nPatientStudy].tag = string.Copy((string)val);
                                            radDoseInfo.tagArray[nPatientStudy].id = TugIdrow[nGroupOuterLoop][DICOM_TAG_IDX];
                                        }
                                    }
                                    nPatientStudy = nPatientStudy + 1;
                                }
                            }
                            #endregion
                        }
                    }

                    #region ExposureInfoの情報取得
                    // The exposure sequence goes into the next free slot: after all RAD_DOSE rows
                    // normally, into slot 1 for discontinue, or into slot 0 when there was no
                    // first detail. Example: 4 RAD_DOSE rows in a create message put it into slot
                    // 4 of 5.
                    radDoseInfo.tagArray[nPatientStudy] = new tagClass();
                    radDoseInfo.tagArray[nPatientStudy].id = string.Copy("0040030E");
                    radDoseInfo.tagArray[nPatientStudy].type = string.Copy("SQ");

                    // Sized by all exposures. Items stay null for exposures not taken and for
                    // exposures without a detail.
                    radDoseInfo.tagArray[nPatientStudy].itemListArray = new itemListClass[nExpCount];

                    List<DataSource> ExposureConditionDetailList2 = new List<DataSource>();
                    for (int i = 0; i < nExpCount; i++)
                    {
                        // Message types other than IN_PROGRESS, DISCONTINUED and
                        // MP_IS_DISCONTINUED leave every item null.
                        if (!(Type == MppsStatusType.IN_PROGRESS || Type == MppsStatusType.DISCONTINUED || Type == MppsStatusType.MP_IS_DISCONTINUED))
                        {
                            break;
                        }
                        ExposureConditionIndex exposureConditionIndex = ExpIdxList[i] as ExposureConditionIndex;

                        if (exposureConditionIndex.IsTakenPicture == false)
                        { continue; }
                        ExposureConditionDetailList2 = ExpIdxList[i].GetDataSourceList("ExposureConditionDetail");

                        if (ExposureConditionDetailList2 != null && ExposureConditionDetailList2.Count > 0)
                        {
                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i] = new itemListClass();
                            // Slots follow the EXP_DOSE rows in table order. nExpDoseCnt advances
                            // for each such row even when nothing is written, so the positions
                            // stay aligned with the table.
                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray = new tagClass[cnt_INFO_GROUP_EXP_DOSE];

                            ExposureConditionDetail exposureConditionDetail =
                                ExposureConditionDetailList2[0] as ExposureConditionDetail;

                            int nExpDoseCnt = 0;
                            #region Dicom情報の取得
                            for (int nOuterLoop = 0; nOuterLoop < nLen_TugIdrow; nOuterLoop++)
                            {
                                if (TugIdrow[nOuterLoop][INFO_GROUP_TAG_IDX] == "EXP_DOSE")
                                {
                                    val = ExposureConditionDetailList2[0].GetValue(
                                        TugIdrow[nOuterLoop][DB_CODE_IDX]);

                                    if (TugIdrow[nOuterLoop][DICOM_TAG_IDX] == "0018115A")
                                    {
                                        radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt] = new tagClass();
                                        // 0018115A is always sent as CONTINUOUS. Below, numeric
                                        // fields equal to 0 and null fields are left out, leaving
                                        // their slots null.
                                        radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt].tag = "CONTINUOUS";
                                        radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt].id = TugIdrow[nOuterLoop][DICOM_TAG_IDX];
                                    }
                                    else if (TugIdrow[nOuterLoop][DICOM_TAG_IDX] == "00180060")
                                    {
                                        if (exposureConditionDetail.EXIexpvlt != 0)
                                        {
                                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt] = new tagClass();
                                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt].tag = Convert.ToString(exposureConditionDetail.EXIexpvlt);
                                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt].id = TugIdrow[nOuterLoop][DICOM_TAG_IDX];
                                        }
                                    }

                                    else if (TugIdrow[nOuterLoop][DICOM_TAG_IDX] == "00181151")
                                    {
                                        if (exposureConditionDetail.EXIexpcrnt != null)
                                        {
                                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt] = new tagClass();
                                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt].tag = Convert.ToString(exposureConditionDetail.EXIexpcrnt);
                                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt].id = TugIdrow[nOuterLoop][DICOM_TAG_IDX];
                                        }
                                    }
                                    else if (TugIdrow[nOuterLoop][DICOM_TAG_IDX] == "00181152")
                                    {
                                        if (exposureConditionDetail.EXIexpmas != null)
                                        {
                                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt] = new tagClass();
                                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt].tag = Convert.ToString(exposureConditionDetail.EXIexpmas);
                                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt].id = TugIdrow[nOuterLoop][DICOM_TAG_IDX];
                                        }
                                    }
                                    else if (TugIdrow[nOuterLoop][DICOM_TAG_IDX] == "00181153")
                                    {
                                        if (exposureConditionDetail.XRIexpuam != null)
                                        {
                                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt] = new tagClass();
                                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt].tag = Convert.ToString(exposureConditionDetail.XRIexpuam);
                                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt].id = TugIdrow[nOuterLoop][DICOM_TAG_IDX];
                                        }
                                    }
                                    else if (TugIdrow[nOuterLoop][DICOM_TAG_IDX] == "00188151")
                                    {
                                        if (exposureConditionDetail.EXRxexpcrntu != 0)
                                        {
                                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt] = new tagClass();
                                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt].tag = Convert.ToString(exposureConditionDetail.EXRxexpcrntu);
                                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt].id = TugIdrow[nOuterLoop][DICOM_TAG_IDX];
                                        }
                                    }
                                    else if (TugIdrow[nOuterLoop][DICOM_TAG_IDX] == "00181150")
                                    {
                                        if (exposureConditionDetail.EXIexptime != null)
                                        {
                                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt] = new tagClass();
                                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt].tag = Convert.ToString(exposureConditionDetail.EXIexptime);
                                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt].id = TugIdrow[nOuterLoop][DICOM_TAG_IDX];
                                        }
                                    }
                                    else if (TugIdrow[nOuterLoop][DICOM_TAG_IDX] == "00181160")
                                    {
                                        if (exposureConditionDetail.EXRflttype != null)
                                        {
                                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt] = new tagClass();
                                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt].tag = Convert.ToString(exposureConditionDetail.EXRflttype);
                                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt].id = TugIdrow[nOuterLoop][DICOM_TAG_IDX];
                                        }
                                    }
                                    else if (TugIdrow[nOuterLoop][DICOM_TAG_IDX] == "00187050")
                                    {
                                        if (exposureConditionDetail.EXRfltmtl != null)
                                        {
                                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt] = new tagClass();
                                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt].tag = Convert.ToString(exposureConditionDetail.EXRfltmtl);
                                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt].id = TugIdrow[nOuterLoop][DICOM_TAG_IDX];
                                        }
                                    }
                                    else
                                    {
                                        if (val != null)
                                        {
                                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt] = new tagClass();
                                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt].tag = Convert.ToString(val);
                                            radDoseInfo.tagArray[nPatientStudy].itemListArray[i].tagArray[nExpDoseCnt].id = TugIdrow[nOuterLoop][DICOM_TAG_IDX];
                                        }
                                    }

                                    nExpDoseCnt = nExpDoseCnt + 1;

                                }

                            }
                            #endregion
                        }
                    }
                    #endregion
                }
                #endregion

                #region FILM_CONSInfo
                List<DataSource> ExpConDetailDataSourceList = new List<DataSource>();
                InfoGroupClass filmconsInfo = null;
                //4つ目はFILM_CONS
                reqroot.InfoGroup[3] = new InfoGroupClass();
                nPatientStudy = 0;

                filmconsInfo = reqroot.InfoGroup[3];
                // A single slot for the 00400321 sequence. It is filled only when
                // ShotDetailInfoSendFlg is on and otherwise stays null.
                filmconsInfo.tagArray = new tagClass[1];

                filmconsInfo.type = string.Copy("FILM_CONS");

                if (ShotDetailInfoSendFlg == true)
                {
                    filmconsInfo.tagArray[0] = new tagClass();
                    filmconsInfo.tagArray[0].id = string.Copy("00400321");
                    filmconsInfo.tagArray[0].type = string.Copy("SQ");
                    filmconsInfo.tagArray[0].itemListArray = new itemListClass[nExpCount];

                    for (int i = 0; i < nExpCount; i++)
                    {
                        ExposureConditionIndex exposureConditionIndex = ExpIdxList[i] as ExposureConditionIndex;

                        if (exposureConditionIndex.IsTakenPicture == false)
                        { continue; }


                        ExpConDetailDataSourceList = ExpIdxList[i].GetDataSourceList("ExposureConditionDetail");
                        if (ExpConDetailDataSourceList != null && ExpConDetailDataSourceList.Count > 0)
                        {
                            ExposureConditionDetail exposureConditionDetail =
                                ExpConDetailDataSourceList[0] as ExposureConditionDetail;

                            #region  Blue Filter

                            // Only exposures whose output device flags include BLUEFILM get a film
                            // item. Any other exposure leaves its item null.
                            if ((exposureConditionDetail.OPDoutdvs & ImageOutputDevice.BLUEFILM) == ImageOutputDevice.BLUEFILM)
                            {
                                nPatientStudy = 0;

                                // This break ends the whole exposure loop for the other message
                                // types, not just the current item.
                                if (!(Type == MppsStatusType.IN_PROGRESS || Type == MppsStatusType.DISCONTINUED || Type == MppsStatusType.MP_IS_DISCONTINUED))
                                {
                                    break;
                                }


                                filmconsInfo.tagArray[0].itemListArray[i] = new itemListClass();
                                // One slot per FILM_INFO row, in table order. nPatientStudy
                                // restarts at 0 for each film item.
                                filmconsInfo.tagArray[0].itemListArray[i].tagArray = new tagClass[cnt_INFO_GROUP_FILM_INFO];


                                #region film Dicom情報の取得
                                for (int m = 0; m < nLen_TugIdrow; m++)
                                {
                                    if (TugIdrow[m][INFO_GROUP_TAG_IDX] == "FILM_INFO")
                                    {
                                        val = ExpConDetailDataSourceList[0].GetValue(TugIdrow[m][DB_CODE_IDX]);

                                        if (TugIdrow[m][DICOM_TAG_IDX] == "21000170")
                                        {
                                            // The copy count is read through
                                            // OutputCondition.opdp_1, while the film size below
                                            // reads opdp_1 directly on the detail.
                                            filmconsInfo.tagArray[0].itemListArray[i].tagArray[nPatientStudy] = new tagClass();
                                            filmconsInfo.tagArray[0].itemListArray[i].tagArray[nPatientStudy].tag =
                                                 Convert.ToString(exposureConditionDetail.OutputCondition.opdp_1.OPDcopy);
                                            filmconsInfo.tagArray[0].itemListArray[i].tagArray[nPatientStudy].id = TugIdrow[m][DICOM_TAG_IDX];
                                        }
                                        else if (TugIdrow[m][DICOM_TAG_IDX] == "20000030")
                                        {
                                            filmconsInfo.tagArray[0].itemListArray[i].tagArray[nPatientStudy] = new tagClass();
                                            filmconsInfo.tagArray[0].itemListArray[i].tagArray[nPatientStudy].tag = "BLUE FILM";
                                            filmconsInfo.tagArray[0].itemListArray[i].tagArray[nPatientStudy].id = TugIdrow[m][DICOM_TAG_IDX];
                                        }
                                        else if (TugIdrow[m][DICOM_TAG_IDX] == "20100050")
                                        {
                                            // Film size numbers 0 to 10 map to fixed size texts.
                                            // Any other number gives an empty string.
                                            string sConvertData = ConvertFilmSizeID(exposureConditionDetail.opdp_1.OPDimgsz);
                                            filmconsInfo.tagArray[0].itemListArray[i].tagArray[nPatientStudy] = new tagClass();
                                            filmconsInfo.tagArray[0].itemListArray[i].tagArray[nPatientStudy].tag = sConvertData;
                                            filmconsInfo.tagArray[0].itemListArray[i].tagArray[nPatientStudy].id = TugIdrow[m][DICOM_TAG_IDX];
                                        }
                                        else
                                        {
                                            if (val != null)
                                            {
                                                filmconsInfo.tagArray[0].itemListArray[i].tagArray[nPatientStudy] = new tagClass();
                                                filmconsInfo.tagArray[0].itemListArray[i].tagArray[nPatientStudy].tag = string.Copy((string)val);
                                                filmconsInfo.tagArray[0].itemListArray[i].tagArray[nPatientStudy].id = string.Copy(TugIdrow[m][DICOM_TAG_IDX]);
                                            }
                                        }
                                        nPatientStudy = nPatientStudy + 1;
                                    }
                                }
                                #endregion
                            }
                            #endregion
                        }
                    }
                }
                #endregion

                #region 共通情報
                // CommonInfo is created here; WriteRequestXml fills its target later, and the
                // response's CommonInfo carries the status read back.
                CommonInfoClass commoninfo = reqroot.CommonInfo = new CommonInfoClass();
                // The "MP_IS_" prefix is dropped as for the status tag: MP_IS_COMPLETED becomes
                // "COMPLETED", and the gateway reads this as the request kind.
                commoninfo.mpps_type = Type.ToString().Replace("MP_IS_", "");

                #endregion

                #region キューファイル名取得
                // The request file is the core plus .txt in the request folder. The response is
                // expected as the key plus .txt in the response folder.
                string fileName = fileCore + QUE_FILE_EXT;
                string reqScuReqFile = ScuReqFolder + "//" + fileName;
                #endregion

                #region DicomGW.exe起動中でない場合は起動
                // DicomGW is started again when neither the kept handle nor a process with its
                // name is running. The result of that start is not checked here.
                if (!(Exist()))
                {
                    DicomGWStart(DicomGwexePath);
                }
                #endregion

                #region MppsリクエストQueをXmlに出力
                mppsreqfs = null;
                // mppsreqfs stays null, because WriteRequestXml creates its own writer. A write
                // failure returns FAILURE at once with nRet 1, before any waiting.
                nRet = WriteRequestXml(reqScuReqFile, mppsreqfs, reqroot);
                if (0 != nRet)
                {
                    Platform.WriteLog(string.Format("FixImageRequest() Error End return[{0}]", MppsFuncDaResult.FAILURE), 1, true);
                    return MppsFuncDaResult.FAILURE;
                }
                #endregion

                #region MppsレスポンスQue受け取り処理

                QueueRoot resroot = null;
                string strFileName = ScuResFolder + "//" + strKey + QUE_FILE_EXT;

                bool bCheckTimeoutFlg = false;
                int nCnt = 0;
                // Polls the response folder every 100 ms for nTimeOut seconds. If no file
                // appears, bCheckTimeoutFlg stays false and the timeout branch below reports it.
                while (true)
                {
                    if (File.Exists(strFileName))
                    {
                        bCheckTimeoutFlg = true;

                        //QueueRoot型へとシリアライズしQueueRoot型のdataにセット
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(QueueRoot));

                        int cnt = 0;

                        // Up to ten open attempts, 100 ms apart, in case the response file cannot
                        // be opened yet. If all ten fail, fs stays null and Deserialize throws,
                        // which ends the call with FAILURE and nRet 2.
                        while (cnt < 10)
                        {

                            try
                            {
                                fs = new FileStream(strFileName, FileMode.Open);

                                if (null == fs)
                                {
                                    Platform.WriteLog(string.Format("Mpps Response Que open error"));
                                }
                                else
                                {
                                    break;
                                }
                            }
                            catch (Exception)
                            {
                                Platform.WriteLog(string.Format("catch exception. Mpps Response Que open error. retry count[{0}]", cnt + 1));
                                Thread.Sleep(100);
                            }


                            cnt++;


                        }

                        // Reuses readerSettings from the CodeValueSetting read, so the response is
                        // also parsed without DTD processing.
                        resroot = (QueueRoot)xmlSerializer.Deserialize(XmlReader.Create(fs, readerSettings));

                        //N-SETタグで返ってきたSOPUID(SOP Instance UID)を、ExpInfoDBに記録
                        if (!(uid_flg_Affect))
                        {

                            // Only when local UIDs are off: the first tag 00001000 in group 0 of
                            // the response replaces strSopInstanceUid.
                            if (resroot.InfoGroup != null)
                            {
                                if (resroot.InfoGroup[0] != null)
                                {
                                    if (resroot.InfoGroup[0].tagArray != null)
                                    {
                                        for (int i = 0; i < resroot.InfoGroup[0].tagArray.Length; i++)
                                        {
                                            if (resroot.InfoGroup[0].tagArray[i].id == "00001000")
                                            {
                                                strSopInstanceUid = resroot.InfoGroup[0].tagArray[i].tag;
                                                break;
                                            }

                                        }

                                    }
                                }
                            }


                        }
                        EventInfo eventInfo = null;
                        // Any status other than 0000 becomes an event keyed by the status itself,
                        // carrying the status, error code and message, and the result turns into
                        // FAILURE_QUERY. The remaining steps still run.
                        if (resroot.CommonInfo.status != "0000")
                        {
                            var param = new Dictionary<string, string>();
                            param.Add(GW_STATUS, resroot.CommonInfo.status);
                            param.Add(GW_ERROR_CODE, resroot.CommonInfo.err_code);
                            param.Add(GW_ERROR_MESSAGE, resroot.CommonInfo.err_message);
                            Platform.PluginInstance.CreateEventInfo(resroot.CommonInfo.status, param, out eventInfo);
                            Platform.WriteLog(eventInfo.Message, 1, true, false, false, resroot.CommonInfo.err_code);
                            eRet = MppsFuncDaResult.FAILURE_QUERY;
                        }

                        #region 接続先デバイス状態の更新
                        for (int i = 0; i < DaEntitys.Count; i++)
                        {

                            // Only the PPS entry whose channel number, as text, equals the
                            // response target is updated. Success clears the error and sets status
                            // 1, raising a change notification only when coming back from 255.
                            // Failure stores the event's PublishID, sets 255 and notifies every
                            // time.
                            if (DaEntitys[i].CHNumber.ToString().Equals(resroot.CommonInfo.target) == true &&
                                DaEntitys[i].ServiceType == "PPS")
                            {
                                if (eventInfo == null)
                                {
                                    if (DaEntitys[i].DeviceStatus == 255)
                                    {
                                        DaEntitys[i].DeviceStatus = 1;
                                        DaEntitys[i].NotifyValueChanged(this, null);
                                    }

                                    DaEntitys[i].DeviceStatus = 1;
                                    DaEntitys[i].ErrorCode = null;
                                }
                                else
                                {
                                    DaEntitys[i].ErrorCode = eventInfo.PublishID.ToString();
                                    DaEntitys[i].DeviceStatus = 255;
                                    DaEntitys[i].NotifyValueChanged(this, null);
                                }
                            }
                        }
                        #endregion

                        // 接続ステータスチェック
                        nRet = StatusChk(resroot.CommonInfo.status);

                        // int.Parse throws for a status that is not a plain number. That ends the
                        // call with FAILURE and nRet 2 after the device update above.
                        nErrorCode = int.Parse(resroot.CommonInfo.status);
                        strErrorMessage = resroot.CommonInfo.err_message;

                        if (fs != null) fs.Close();
                        // The response file is deleted after it has been read, so a later call
                        // does not find it again.
                        File.Delete(strFileName);
                        break;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(100);
                    }

                    nCnt++;

                    // Example: nTimeOut 30 stops after 300 passes without a file, about 30 seconds
                    // plus the time spent on the checks.
                    if (nCnt >= nTimeOut * 10)
                    {
                        break;
                    }
                }
                #endregion

                #region タイムアウト入りました場合の処理
                // bCheckTimeoutFlg is set as soon as the response file is seen. A file that then
                // fails to parse is reported through the catch, not as a timeout.
                if (false == bCheckTimeoutFlg)
                {
                    var param = new Dictionary<string, string>();
                    Platform.PluginInstance.CreateEventInfo(ERROR_ID_TIMEOUT, param, out EventInfo eventInfo);

                    Platform.WriteLog("TimeOut", 1, true);

                    eRet = MppsFuncDaResult.TIMEOUT;
                    nRet = 1;
                }
                #endregion

            }
            catch (Exception exception)
            {
                Platform.WriteLog(exception.Message, 1, true);
                eRet = MppsFuncDaResult.FAILURE;
                nRet = 2;
            }
            finally
            {
                // Closes any stream left open by an early return or an exception.
                if (mppsreqfs != null) mppsreqfs.Close();
                if (fs != null) fs.Close();
            }
            #endregion

            #region 終了ログ出力
            Platform.WriteLog(string.Format("sendMPPS() End. return[{0}] nRet=[{1}]", eRet.ToString(), nRet));
            #endregion
            return eRet;
        }
        #endregion

        #region SopClassUid作成
        /// <summary>
        /// SopClassUid作成
        /// </summary>
        /// <param name="bAffectedSOPInstanceUID"></param>
        /// <param name="bSOPInstanceUID"></param>
        /// <returns></returns>
        private void SopClassUidMake(bool bAffectedSOPInstanceUID, bool bSOPInstanceUID
                                    , out string strNcSopClassUid1, out string strNcSopClassUid2, out string strNsSopClassUid)
        {
            #region 開始ログ出力
            // The first and third outputs always get the same fixed class UID. The second copies
            // it only when both flags are true and is null otherwise.
            Platform.WriteLog(string.Format("SopClassUidMake() Start bAffectedSOPInstanceUID=[{0}] bSOPInstanceUID=[{1}]", bAffectedSOPInstanceUID, bSOPInstanceUID));
            #endregion

            strNcSopClassUid1 = "1.2.840.10008.3.1.2.3.3";
            strNsSopClassUid = "1.2.840.10008.3.1.2.3.3";
            if (bAffectedSOPInstanceUID && bSOPInstanceUID)
            {
                strNcSopClassUid2 = strNcSopClassUid1;
            }
            else
            {
                strNcSopClassUid2 = null;
            }
            #region 終了ログ出力
            Platform.WriteLog(string.Format("SopClassUidMake() End strNcSopClassUid1=[{0}] strNcSopClassUid2=[{1}] strNsSopClassUid=[{2}]",
                                            strNcSopClassUid1, strNcSopClassUid2, strNsSopClassUid));
            #endregion
        }
        #endregion

        #region SopInstanceUid作成
        /// <summary>
        /// SopInstanceUid作成
        /// </summary>
        /// <param name="bAffectedSOPInstanceUID"></param>
        /// <param name="bSOPInstanceUID"></param>
        /// <param name="strNcSopInstanceUid"></param>
        /// <param name="strNsSopInstanceUid"></param>
        private void SopInstanceUidMake(bool bAffectedSOPInstanceUID, bool bSOPInstanceUID
                                       , out string strNcSopInstanceUid, out string strNcSopInstanceUid2, out string strNsSopInstanceUid)
        {
            #region 開始ログ出力
            // Makes one UID and shares it. With the first flag off, all three outputs are null.
            // With it on, the first and third get the UID, and the second gets it too only when
            // the second flag is on.
            Platform.WriteLog(string.Format("SopInstanceUidMake() Start bAffectedSOPInstanceUID=[{0}] bSOPInstanceUID=[{1}]", bAffectedSOPInstanceUID, bSOPInstanceUID));
            #endregion

            strNcSopInstanceUid = null;
            strNcSopInstanceUid2 = null;
            strNsSopInstanceUid = null;

            if (bAffectedSOPInstanceUID)
            {
                string strWk = SopInstanceUidMake();
                strNcSopInstanceUid = strWk;
                strNsSopInstanceUid = strWk;
                if (bSOPInstanceUID)
                {
                    strNcSopInstanceUid2 = strWk;
                }
            }
            #region 終了ログ出力
            Platform.WriteLog(string.Format("SopInstanceUidMake() End strNcSopInstanceUid=[{0}] strNcSopInstanceUid2=[{1}] strNsSopInstanceUid=[{2}]",
                                            strNcSopInstanceUid, strNcSopInstanceUid2, strNsSopInstanceUid));
            #endregion
        }
        #endregion

        #region nSopInstanceUidの生成
        /// <summary>
        /// nSopInstanceUidの生成
        /// </summary>
        /// <returns>nSopInstanceUid</returns>
        private string SopInstanceUidMake()
        {
            #region 開始ログ出力
            // Joins the fixed leading parts, SerialNo, today's date as yyyyMMdd, the current time
            // and a millisecond-based number with dots. Each DateTime.Now is read separately. The
            // result stays empty if building it throws.
            Platform.WriteLog("SopInstanceUidMake() Start");
            #endregion

            string strWk = "";

            try
            {
                string strSopInstanceUID = "1.2.392.200036.9107";   // 固定値
                string strInst = "307";                             // 固定値（コード体系登録機関）
                string strSerialNo = SerialNo;                      // シリアルNO(設定ファイル値)
                string strCurrentDate = DateTime.Now.ToString("yyyyMMdd");     // 現在日付
                string strCurrentTime = DateTime.Now.ToString("HHmmss");       // 現在時刻
                {
                    // Leading zeros of the time are removed, but at least one digit is kept.
                    // Example: 000501 becomes 501, and 000000 becomes 0.
                    char[] inChars = strCurrentTime.ToCharArray();

                    foreach (char value in inChars)
                    {
                        if (value != '0')
                            break;
                        strCurrentTime = strCurrentTime.Remove(0, 1);

                        if (strCurrentTime == "0")
                            break;
                    }
                }
                string strClassificationValue = "41";               // 固定値
                // Milliseconds followed by a 1, with leading zeros removed. Example: 007 gives
                // 0071, then 71; 000 gives 0001, then 1.
                string strInstanceNumber = DateTime.Now.ToString("fff") + "1";  // 現在時間ms…固定値
                {
                    char[] inChars = strInstanceNumber.ToCharArray();

                    foreach (char value in inChars)
                    {
                        if (value != '0')
                            break;
                        strInstanceNumber = strInstanceNumber.Remove(0, 1);

                        if (strInstanceNumber == "0")
                            break;
                    }
                }

                // SOP Instance UID

                strWk = strSopInstanceUID + "." +
                        strInst + "." +
                        strSerialNo + "." +
                        strCurrentDate + "." +
                        strCurrentTime + "." +
                        strClassificationValue + "." +
                        strInstanceNumber;

            }
            catch (Exception ex)
            {
                Platform.WriteLog(ex.Message, 1, true);
            }

            #region 終了ログ出力
            Platform.WriteLog(string.Format("SopInstanceUid() End return[{0}]", strWk));
            #endregion

            return strWk;
        }
        #endregion

        #region 重複していないQueFileメイキング
        /// <summary>
        /// 重複していないQueFileメイキング
        /// </summary>
        /// <returns>重複していないQueFile</returns>
        private string MakeKeyword()
        {
            #region 開始ログ出力

            Platform.WriteLog("MakeKeyword() Start");

            #endregion

            // The keyword only reaches the log inside CreateQueFileName, so the name is built the
            // same way for any keyword.
            string fileCore = CreateQueFileName("SCP");
            fileCore = fileCore.Replace(QUE_FILE_EXT, "");

            #region 終了ログ出力

            Platform.WriteLog(string.Format("MakeKeyword() End return[{0}]", fileCore));

            #endregion
            return fileCore;

        }
        #endregion

        #region Queファイル名の作成
        /// <summary>
        /// Queファイル名の作成
        /// </summary>
        public string CreateQueFileName(string keyword)
        {
            #region 開始ログ出力
            // Name layout: QUE_SERVICE_NAME plus "Scu_", a yyyyMMddHHmmss stamp, the counter with
            // at least three digits, a fixed result 0, "Request_" and a fixed operation 0, then
            // the extension. Example: the third call within one second gives
            // MppsScu_<stamp>_002_0_Request_0.txt.
            Platform.WriteLog(string.Format("CreateQueFileName() Start keyword=[{0}]", keyword));
            #endregion

            string strQueFileName = null;

            try
            {
                lock (QueFileNameLock)
                {
                    string QueAPName;
                    int Operation = 0;
                    int Result = 0;
                    string Target;

                    //------------------------------------------------------
                    // ファイル名作成
                    // 例 : ＜SERVICE名２文字TARGET名２文字_UTC(年月日時分秒３桁msec)_連番
                    //        1002_20140624183643_000_422_5
                    // ※連番は３桁数字。同じ時刻の場合は999までカウントアップされる。
                    //   ３桁を超えるとそのまま連番が伸びる。
                    // UTCは出力先のPCに依存する。
                    //------------------------------------------------------

                    QueAPName = MppsDataAccessor.QUE_SERVICE_NAME + "Scu_";

                    Target = "Request_";

                    // タイムスタンプを読み込み
                    string NowDateTime = DateTime.Now.ToString("yyyyMMddHHmmss");

                    // 前回読み込み時と時間が同じかどうかでカウントアップするか判定
                    if (QueFileTime == NowDateTime)
                    {
                        // 前回取得時間と取得時間の差が無い場合はカウントアップ
                        SqNum += 1;
                    }
                    else
                    {
                        // 時間が違う場合、前回時間取得時間を更新し、0に戻す
                        QueFileTime = NowDateTime;
                        SqNum = 0;
                    }

                    // Result and Operation are fixed at 0 here, so every name carries _0_ before
                    // the target and ends in 0 before the extension.
                    strQueFileName = QueAPName + NowDateTime + string.Format("_{0:d3}_{1}_", SqNum, Result);

                    // 連番、拡張子を追加してQueファイル名の作成
                    strQueFileName = string.Concat(strQueFileName, Target, Operation, MppsDataAccessor.QUE_FILE_EXT);
                }
            }
            catch (Exception ex)
            {
                Platform.WriteLog(ex.Message, 1, true);
                strQueFileName = "";
            }

            #region 終了ログ出力
            Platform.WriteLog(string.Format("CreateQueFileName() End return[{0}]", strQueFileName));
            #endregion

            return strQueFileName;
        }
        #endregion

        #region Mppsリクエストファイル生成
        /// <summary>
        /// Xmlファイルにデータを書き込むメソッド
        /// </summary>
        /// <param name="path">Xmlを出力するパス</param>
        /// <param name="fs">FileStreamクラスのオブジェクト(基本はなにも指定しないで、nullに引数渡してください)</param>
        /// <param name="WriteQueueRoot">QueueRoot型の引き数(Xmlにシリアライズされます。)</param>
        ///<returns>0:成功 1:失敗</returns>
        public int WriteRequestXml(string path, System.IO.FileStream fs, QueueRoot WriteQueueRoot)
        {
            #region 開始ログ出力
            // Stamps the tree with the current time, a fixed sequence number and the request type.
            // It then sets the target channel and writes the tree as tab-indented UTF-8 XML
            // without namespace declarations. The fs argument is only logged. Returns 1 when
            // anything throws, including a null CommonInfo.
            Platform.WriteLog(string.Format("WriteRequestXml() Start path=[{0}] fs=[{1}] WriteQueueRoot=[{2}]", path, fs, WriteQueueRoot));
            #endregion

            int nRet = 0;
            XmlWriter writer = null;

            try
            {
                // Contect構造体に終わり時間などを入れていく
                WriteQueueRoot.datetime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                // sqnum is always 00000000, so requests differ only by file name and content.
                WriteQueueRoot.sqnum = "00000000";
                WriteQueueRoot.type = "MPPS-SCU-REQ";

                #region DA接続先情報取得
                // Every enabled PPS entry overwrites the target, so the last one in the list wins.
                // With none enabled, the target keeps whatever value it had.
                for (int i = 0; i < DaEntitys.Count; i++)
                {
                    if (DaEntitys[i].Enabled == true &&
                        DaEntitys[i].ServiceType == "PPS")
                    {
                        WriteQueueRoot.CommonInfo.target = DaEntitys[i].CHNumber.ToString();

                    }

                }
                #endregion

                // XmlSerializerクラスのインスタンスを作成
                XmlSerializer serializer = new XmlSerializer(typeof(QueueRoot));

                // Xmlの各種設定
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                settings.Indent = true;
                settings.IndentChars = "\t";

                // XmlWriterのインスタンスを作成
                writer = XmlWriter.Create(path, settings);

                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding
                // its default xsi and xsd declarations to the root element.
                ns.Add("", "");

                //Xmlファイルへ書き込み
                serializer.Serialize(writer, WriteQueueRoot, ns);


            }
            catch (Exception ex)
            {
                Platform.WriteLog(ex.Message, 1, true);
                nRet = 1;
            }
            finally
            {
                // Closing the writer flushes and releases the request file, including after a
                // failed serialization.
                if (writer != null) writer.Close();
            }

            #region 終了ログ出力
            Platform.WriteLog(string.Format("WriteRequestXml() End return[{0}]", nRet));
            #endregion

            return nRet;
        }
        #endregion

        #region TagCodeからDbコードに変換
        /// <summary>
        /// TugId.csvを使用し、引数のTagCodeに該当するDbコードを返却
        /// </summary>
        /// <param name="Tagcode">指定したいコード</param>
        /// <returns>Dbコード</returns>
        public List<string> TagCode2Dbcode(string Tagcode, out string DataType)
        {
            // ST is the type reported when no row matches. After an exception, DataType stays
            // empty and the list holds the matches found so far.
            string getDataType = "ST";
            List<string> wk = null;
            DataType = "";
            try
            {
                wk = new List<string>();

                for (int loop1 = 0; loop1 < TugIdrow.Length; loop1++)
                {
                    //DICOMCODEとの合致を調べる
                    for (int i = 0; i < 3; i++)
                    {
                        // Compares against the first three columns of each row. On a match the DB
                        // code and the VR of that row are taken, and the last matching row decides
                        // the type.
                        int result = string.Compare(Tagcode, TugIdrow[loop1][i]);

                        //合致するコードが見つかった場合
                        if (result == 0)
                        {
                            // Replacing the whole string with the DB code yields just that code. A
                            // code found in two columns of one row is added twice.
                            wk.Add(Tagcode.Replace(Tagcode, TugIdrow[loop1][DB_CODE_IDX]));
                            getDataType = TugIdrow[loop1][VR_IDX];
                        }

                    }

                }

                DataType = getDataType;

            }
            catch (Exception ex)
            {
                Platform.WriteLog(ex.Message, 1, true);
            }

            return wk;
        }
        #endregion

        #region RIS-DICOM変換テーブル読み込み
        /// <summary>
        /// 変換テーブル読み込み
        /// </summary>
        /// <param name="path">変換テーブルファイルパス</param>
        /// <returns>0:成功 1:失敗</returns>
        public int ReadRisMwm2ExpDicom(string path)
        {
            int nRet = 0;

            #region 開始ログ出力
            Platform.WriteLog(string.Format("ReadRisMwm2ExpDicom() Start path=[{0}]", path));
            #endregion

            try
            {
                using TextFieldParser parser = new TextFieldParser(path, Encoding.GetEncoding("utf-8"));
                // Fields are split at commas or tabs, and ';' lines are comments. Rows keep their
                // own field counts, which sendMPPS checks before it uses column 4.
                parser.TextFieldType = FieldType.Delimited;
                string[] parserDelimiter = { ",", "\t" };
                parser.SetDelimiters(parserDelimiter);
                parser.CommentTokens = new string[] { ";" };

                string[][] row;
                // Up to 10000 records. More records throw in the loop, returning 1 with the
                // previous table kept.
                row = new string[10000][];
                for (int i = 0; i < row.Length; i++)
                {
                    row[i] = new string[3];
                }
                int count = 0;

                while (!parser.EndOfData)
                {
                    row[count] = parser.ReadFields();
                    count += 1;
                }

                RisMwm2ExpDicomrow = new string[count][];
                Array.Copy(row, RisMwm2ExpDicomrow, count);
            }
            catch (Exception ex)
            {
                Platform.WriteLog(string.Format("ReadRisMwm2ExpDicom() Error[{0}]", ex), 1, true);
                nRet = 1;
            }

            #region 終了ログ出力
            Platform.WriteLog(string.Format("ReadRisMwm2ExpDicom() End return[{0}]", nRet));
            #endregion

            return nRet;
        }
        #endregion

        #region ConvertDate
        public string ConvertDate(object obj)
        {
            // A value that is not a string, or is null, comes back as null. A string not exactly
            // in yyyy-MM-dd form comes back empty. A valid value simply loses its dashes and
            // becomes yyyyMMdd.
            string data = obj as string;

            if (data == null)
            {
                return data;
            }

            try
            {
                DateTime dt = DateTime.ParseExact(data, "yyyy-MM-dd", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                return dt.ToString("yyyyMMdd");
            }
            catch (Exception)
            {
                Platform.WriteLog(string.Format("Date Format error. [{0}]", data));
                return "";
            }
        }
        #endregion

        #region ConvertTime
        public string ConvertTime(object obj)
        {
            // Non-string or null input returns null. Text matching none of the formats returns an
            // empty string.
            string data = obj as string;

            if (data == null)
            {
                return data;
            }

            // Accepted shapes: hour only, hour-minute, hour-minute-second with up to six fraction
            // digits, or colon-separated. Examples: 0930 gives 093000, 09:30:15 gives 093015, and
            // 093015.25 drops the fraction to 093015.
            string[] formats =
                {
                    "HH",
                    "HHmm",
                    "HHmmss",
                    "HHmmss.f",
                    "HHmmss.ff",
                    "HHmmss.fff",
                    "HHmmss.ffff",
                    "HHmmss.fffff",
                    "HHmmss.ffffff",
                    "HH:mm:ss"
                };

            try
            {
                DateTime dt = DateTime.ParseExact(data, formats, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None);

                return dt.ToString("HHmmss");
            }
            catch (Exception)
            {
                Platform.WriteLog(string.Format("Time Format error. [{0}]", data));
                return "";
            }
        }
        #endregion

        #region インフォグループTagカウント
        /// <summary>
        /// インフォグループのテーブル件数を取得
        /// </summary>
        private int GetInfoGroupTagCount(string[][] TagIdRow, string InfoGroupName)
        {
            #region 開始ログ出力
            Platform.WriteLog("GetInfoGroupTagCount() Start");
            #endregion

            // Counts the rows whose column 0 equals the name exactly, letter case included. A null
            // table gives 0, and an exception returns the count reached so far. Example: a table
            // with 28 MPPS_REQ rows gives 28 for "MPPS_REQ".
            int wk = 0;

            try
            {
                if (TagIdRow != null)
                {
                    for (int i = 0; i < TagIdRow.Length; i++)
                    {
                        if (TagIdRow[i][INFO_GROUP_TAG_IDX] == InfoGroupName)
                        {
                            wk = wk + 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Platform.WriteLog(ex.Message, 1, true);
            }

            #region 終了ログ出力
            Platform.WriteLog(string.Format("GetInfoGroupTagCount() End Count=[{0}]", wk));
            #endregion

            return wk;
        }
        #endregion

        #region CreatePNToQueFile
        /// <summary>
        /// PNを連結したものを返す
        /// </summary>
        /// <returns></returns>
        private string CreatePNToQueFile(string asciiName, string kanjiName, string kanaName)
        {
            // Splits each name at backslashes and joins matching parts as ascii=kanji=kana, with a
            // backslash between parts. Example: A\B, C\D and E\F give A=C=E\B=D=F. The part count
            // comes from the first name; if another name has fewer parts, the exception leaves the
            // text built so far, which ends in a backslash.
            string wk = "";
            try
            {
                string[] res = { "\\" };
                string[] arrAscii, arrKanji, arrKana;
                int rCount;
                arrAscii = asciiName.Split(res, StringSplitOptions.None);
                rCount = arrAscii.Length;
                arrKanji = kanjiName.Split(res, StringSplitOptions.None);
                arrKana = kanaName.Split(res, StringSplitOptions.None);

                for (int i = 0; i < rCount; i++)
                {

                    wk += arrAscii[i] + "=" + arrKanji[i] + "=" + arrKana[i];
                    wk += "\\";
                }

                // Removes the last backslash added by the loop. Even an empty first name gives one
                // part, so wk holds at least one joined part and its trailing backslash here.
                wk = wk.Remove(wk.Length - 1);
            }
            catch (Exception ex)
            {
                Platform.WriteLog(ex.Message, 1, true);
            }

            return wk;
        }
        #endregion

        #region ConvertFilmSizeID
        public string ConvertFilmSizeID(short FilmSizeNo)
        {
            // Codes outside 0 to 10 fall through the switch, and the result is an empty string.
            string convertData = "";
            try
            {
                switch (FilmSizeNo)
                {
                    case 0:
                        convertData = "8INX10IN";
                        break;
                    case 1:
                        convertData = "10INX12IN";
                        break;
                    case 2:
                        convertData = "11INX14IN";
                        break;
                    case 3:
                        convertData = "14INX14IN";
                        break;
                    case 4:
                        convertData = "14INX17IN";
                        break;
                    case 5:
                        convertData = "24CMX30CM";
                        break;
                    case 6:
                        convertData = "18CMX24CM-M";
                        break;
                    case 7:
                        convertData = "18CMX24CM";
                        break;
                    case 8:
                        convertData = "17INX17IN";
                        break;
                    case 9:
                        convertData = "24CMX30CM-M";
                        break;
                    case 10:
                        convertData = "15CMX30CM";
                        break;
                }
            }
            catch (Exception ex)
            {
                Platform.WriteLog(ex.Message, 1, true);
            }

            return convertData;
        }
        #endregion

        #region ErrorCode配列セット
        /// <summary>
        /// エラーコード配列をセット
        /// </summary>
        public void SetErrorCodeList()
        {
            // Called from SetupInforead. Until then every slot is null, and StatusChk finds no
            // connection codes among them.
            ErrorCodeList[0] = ERROR_ID_CONNECTION_1;
            ErrorCodeList[1] = ERROR_ID_CONNECTION_2;
            ErrorCodeList[2] = ERROR_ID_CONNECTION_3;
            ErrorCodeList[3] = ERROR_ID_CONNECTION_4;
            ErrorCodeList[4] = ERROR_ID_CONNECTION_5;
            ErrorCodeList[5] = ERROR_ID_CONNECTION_6;
            ErrorCodeList[6] = ERROR_ID_CONNECTION_7;
            ErrorCodeList[7] = ERROR_ID_CONNECTION_8;
            ErrorCodeList[8] = ERROR_ID_CONNECTION_9;
        }
        #endregion

        #region DicomGWからのステータスヲチェック
        /// <summary>
        /// DicomGWからのステータスヲチェック
        /// </summary>
        /// <param name="status">ステータスコード</param>
        /// <returns></returns>
        public int StatusChk(string status)
        {
            try
            {
                // Returns 0 for 0000, 1 for a status listed in ErrorCodeList (such as the value of
                // ERROR_ID_CONNECTION_1), and 2 for any other status. A null status matches one of
                // the unfilled null slots and also returns 1. sendMPPS passes the result on as
                // nRet.
                if (status == "0000")
                {
                    Platform.WriteLog(string.Format("DicomGW success response[0]"));
                    return 0;
                }
                else
                {
                    for (int i = 0; i < ErrorCodeList.Length; i++)
                    {
                        if (ErrorCodeList[i] == status)
                        {
                            Platform.WriteLog(string.Format("DicomGW conection Error. response[1]"), 1, true);
                            return 1;
                        }
                    }
                    Platform.WriteLog(string.Format("DicomGW Data Error. response[1]"), 1, true);
                    return 2;

                }
            }
            catch (Exception ex)
            {
                Platform.WriteLog(ex.Message, 1, true);
                return 2;
            }

        }
        #endregion
        #endregion

        #region  SystemLimit

        #region システム終了
        /// <summary>
        /// システム終了
        /// </summary>
        public override ProcessResult SystemEnd()
        {
            #region 開始ログ出力
            Platform.WriteLog("SystemEnd() Start", 4, true);
            #endregion

            // Stops DicomGW through DicomGWEnd, which can block for about 15 seconds while
            // waiting. The result is SUCCESS whatever happens.
            DicomGWEnd();


            #region 終了ログ出力
            Platform.WriteLog(string.Format("SystemEnd() End return[{0}]", ProcessResult.SUCCESS), 4, true);
            #endregion

            return ProcessResult.SUCCESS;
        }
        #endregion

        #region システム終了リクエスト
        /// <summary>
        /// システム終了リクエスト
        /// </summary>
        /// <returns></returns>
        public override SystemEndRequestResult SystemEndRequest()
        {
            #region 開始ログ出力
            Platform.WriteLog("SystemEndRequest() Start", 4, true);
            #endregion

            // Nothing is checked before NO_PROB is returned, so the error path below is never
            // taken.
            try
            {
            }
            catch (Exception ex)
            {
                Platform.WriteLog(ex.Message, 1, true);
                return SystemEndRequestResult.ERROR_ABORT;
            }

            #region 終了ログ出力
            Platform.WriteLog(string.Format("SystemEndRequest() End return[{0}]", SystemEndRequestResult.NO_PROB), 4, true);
            #endregion

            return SystemEndRequestResult.NO_PROB;

        }
        #endregion

        #region 指定タイムアウト時間以内に処理が終了しなかった時の処理
        /// <summary>
        /// 指定タイムアウト時間以内に処理が終了しなかった時の処理
        /// </summary>
        /// <returns></returns>
        public MppsFuncDaResult End()
        {

            #region 開始ログ出力
            Platform.WriteLog(string.Format("End() Start"));
            #endregion

            // Same shutdown as SystemEnd, returning SUCCESS in every case.
            DicomGWEnd();

            #region 終了ログ出力
            Platform.WriteLog(string.Format("End() End return[{0}]", MppsFuncDaResult.SUCCESS));
            #endregion

            return MppsFuncDaResult.SUCCESS;


        }
        #endregion

        #region システム終了リクエスト送信
        /// <summary>
        /// HISサーバーへシステム終了リクエスト
        /// </summary>
        /// <returns></returns>
        public int RequstSytemEnd()
        {
            #region 開始ログ出力
            // Only logs and returns 0; no request is sent.
            Platform.WriteLog(string.Format("RequstSytemEnd() Start"));
            #endregion

            #region 終了ログ出力
            Platform.WriteLog(string.Format("RequstSytemEnd() End return[{0}]", 0));
            #endregion

            return 0;
        }
        #endregion

        #endregion

        #region Initializer

        /// <summary>
        /// _MppsAccInfo is built in Initialize and returned by GetDataAccessorInstanceInfoList. It
        /// stays null until Initialize runs.
        /// </summary>
        private Dradevio.Platform.Frameworks.Infos.DataAccessorInstanceInfo _MppsAccInfo = null;     // DataAccessorInstanceInfoクラス
        private MppsDataAccessor _MppsAcc = null;                                      // MppsDataAccessorクラス

        /// <summary>
        /// MppsDataAccessorクラスのコンストラクタ
        /// </summary>
        public MppsDataAccessor()
        {
            // Each construction replaces the static instance, which Initialize then registers.
            gMppsDataAccessor = this;
        }

        #region IPlugin Interface
        /// <summary>
        /// プラグインの著作元を返します
        /// </summary>
        /// <returns>著作元文字列</returns>
        public string GetAutherName()
        {
            return "DRADEVIO";
        }

        /// <summary>
        /// プラグインの説明を返します
        /// </summary>
        /// <returns>プラグインの説明文字列</returns>
        public string GetDescription()
        {
            return "MppsDataAccessor";
        }

        /// <summary>
        /// プラグインの正式名称を返します
        /// </summary>
        /// <returns></returns>
        public string GetOfficialName()
        {
            return "MppsDataAccessor";
        }

        public string GetVersion()
        {
            // Reads the file version resource of the file the executing assembly was loaded from.
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            return fileVersion.FileVersion;
        }

        public T QueryInterface<T>()
        {
            // Only IDataAccessorCreator is answered with this instance. Any other type gets
            // default(T), which is null for interfaces.
            if (typeof(T).Equals(typeof(Dradevio.Platform.Frameworks.Creators.IDataAccessorCreator)))
            {
                return (T)(object)this;
            }
            else
                return default(T);
        }

        #endregion

        #region AbstractConsole methods
        #region Component継承実装メソッド

        public override DataAccessorInstanceInfo[] GetDataAccessorInstanceInfoList()
        {
            // Always exactly one entry. That entry is null when Initialize has not run, or failed
            // before building the instance info.
            var wkList = new List<DataAccessorInstanceInfo>();

            wkList.Clear();

            wkList.Add(_MppsAccInfo);
            return wkList.ToArray();
        }

        public override object GetDataAccessorInstance(DataAccessorInstanceInfo instanceInfo)
        {
            // A null info gives null, and the IMppsDataAccessorInterface type gives this instance.
            // Any other type is left to the base class.
            if (instanceInfo == null)
            {
                return null;
            }
            else if (instanceInfo.InstanceType == typeof(IMppsDataAccessorInterface))
            {
                return this;
            }
            return base.GetDataAccessorInstance(instanceInfo);
        }

        public override Dradevio.Platform.Frameworks.Interfaces.IPlugin GetPlugin()
        {
            return this;
        }

        #endregion

        #region IPlugin実装メソッド

        /// <summary>
        /// プラグインを初期化する。
        /// </summary>
        /// <returns></returns>
        public override PluginInitializeResult Initialize()
        {
            PluginInitializeResult ret = PluginInitializeResult.SUCCEEDED;

            #region 開始ログ出力

            Platform.WriteLog("Initialize() Start", 0, false, false, true);

            #endregion

            try
            {
                // Platform.Instance and Platform.PluginInstance are set before anything else,
                // since the error path below calls CreateEventInfo through
                // Platform.PluginInstance. The instance info built next registers
                // gMppsDataAccessor under IMppsDataAccessorInterface, the type that
                // GetDataAccessorInstance answers with this.
                Platform.Instance = platform;
                Platform.PluginInstance = this;//プラグイン自身を設定
                base.Initialize();

                // run plugin initialize
                _MppsAccInfo = new DataAccessorInstanceInfo(GetOfficialName(), typeof(IMppsDataAccessorInterface), 1, gMppsDataAccessor);

                currentPath = this.GetCommonPlatformPath(Dradevio.Platform.Frameworks.Infos.Path.DirectoryKind.Current);

            }
            catch (Exception exception)
            {
                Platform.WriteLog(exception.Message, 1, true);
                // A failure is reported both as the FAILED result and as an initialization event.
                ret = PluginInitializeResult.FAILED;
                var param = new Dictionary<string, string>();
                Platform.PluginInstance.CreateEventInfo(ERROR_ID_INITIALIZE, param, out EventInfo eventInfo);
            }

            #region 終了ログ出力
            Platform.WriteLog(string.Format("Initialize() End return[{0}]", ret), 0, false, false, true);
            #endregion

            return ret;
        }


        /// <summary>
        /// プラグインの初期化完了イベントに応えます
        /// </summary>
        /// <returns></returns>
        public override PluginInitializeResult InitializeEnd()
        {
            PluginInitializeResult ret = base.InitializeEnd();

            return ret;
        }

        #endregion

        #endregion

        #endregion

    }
}
