/*
 * Shows the app's version and formatted build time, then checks connectivity and, if the app is
 * online, runs two independent requests. One compares the local build stamp with the server's
 * latest and, when the local stamp is older, shows an update panel with a looping arrow tween. The
 * other posts an access log of machine and display details. Init has to run first, because
 * SetAppInfo caches the arrow's start Y and the AudioSource that StartArrowAnimation and
 * OnButtonClicked use later. Either failed connectivity check shows the offline notice and skips
 * both requests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using AppInfoManager;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Profiling;
using UnityEngine.Networking;


// バージョン情報用のデータクラス
[System.Serializable]
public class VersionData
{
    public string version;
    /// <summary>
    /// Expected in the same 14-digit yyyyMMddHHmmss form as BuildInfo.BuildTime, because it is
    /// parsed with long.Parse and compared numerically.
    /// </summary>
    public string build;
}
namespace AppInfoManager
{
    /// <summary>
    /// SetAppInfo gets this AudioSource through GetComponent, so the attribute guarantees the
    /// lookup finds one.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class AppInfoManager : MonoBehaviour
    {
        const uint Mega = 1048576;  // 2^20: バイト単位のメモリを直接 MB (メガバイト) に変換するために使います。

        // サーバーへデータを送受信するためのURL
        [Header("Parameter")]
        public string serverURL = "https://tadanolab.jp";  // 送信先のサーバーURL
        public string connectivityTestURL = "http://clients3.google.com/generate_204";  // インターネット接続確認用のURL
        /// <summary>
        /// Sent both as the name query of the version request and as app_name in the access log; an
        /// empty value is sent as empty.
        /// </summary>
        public string appName ="";  // アプリケーション名. 例: <アプリケーション名>PlayLog_GP


        // 更新案内パネルと矢印オブジェクト
        [Header("Assets")]
        [SerializeField] private GameObject updateCautionPanel;
        /// <summary>
        /// Its Y position when SetAppInfo runs is the base of the looping tween.
        /// </summary>
        [SerializeField] private GameObject arrowImage;

        [SerializeField] private TextMeshProUGUI versionNoText;
        [SerializeField] private TextMeshProUGUI buildNoText;
        /// <summary>
        /// curVerText and newVerText are filled only when the server reports a newer build.
        /// </summary>
        [SerializeField] private TextMeshProUGUI curVerText;
        [SerializeField] private TextMeshProUGUI newVerText;
        [SerializeField] private AudioClip audioClip;
        /// <summary>
        /// Hidden in Awake and shown only when a connectivity check fails.
        /// </summary>
        [SerializeField] private TextMeshProUGUI offlineNoticeText;

        /// <summary>
        /// Taken once per SetAppInfo, so the tween always moves relative to where the arrow stood
        /// at that moment.
        /// </summary>
        private float _arrowInitPositionY;
        private AudioSource _audioSource;

        void Awake()
        {
            offlineNoticeText.gameObject.SetActive(false);
        }

        // OnEnableの時に呼ばれる様にします。
        public void Init()
        {
            // SetAppInfo always runs; the network check starts only for an active object, since a
            // coroutine cannot start on an inactive one.
            SetAppInfo();

            // gameObject が activeSelf であれば IEnumerator の CheckInternetConnection を実行する
            if (gameObject.activeSelf)
            {
                StartCoroutine(CheckInternetConnection());
            }
        }


        // アプリケーション情報をセットする
        public void SetAppInfo()
        {
            // Kept hidden until GetVersionInfo finds a newer server build.
            updateCautionPanel.SetActive(false);
            _arrowInitPositionY = arrowImage.transform.position.y;
            _audioSource = GetComponent<AudioSource>();
            
            // 現在のバージョンを表示
            Debug.Log("BuildNo : " + BuildInfo.BuildTime);
            versionNoText.text = "Ver " + BuildInfo.Version;
            buildNoText.text = "Build No. " + FormatBuildNo(BuildInfo.BuildTime);
        }

        /// <summary>
        /// Turns a 14-digit stamp into "MMM dd, yyyy HH:mm:ss"; it returns an empty string on
        /// failure, so the label then shows "Build No. " with nothing after it.
        /// </summary>
        string FormatBuildNo(string buildNo)
        {
            DateTime buildDateTime;
            // Requires exactly the 14-digit layout; any other length, non-digit text or null makes
            // the parse fail.
            if (DateTime.TryParseExact(buildNo, "yyyyMMddHHmmss", null, DateTimeStyles.None, out buildDateTime))
            {
                // InvariantCulture keeps English month abbreviations whatever the device locale.
                string formattedDateTime = buildDateTime.ToString("MMM dd, yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                Debug.Log("Formatted Date: " + formattedDateTime);
                return formattedDateTime;
            }
            
            Debug.LogError("Invalid date format!");
            return string.Empty;
        }

        // インターネット接続を確認するメソッド
        private IEnumerator CheckInternetConnection()
        {
            // 最初に簡単な確認を行います。
            if (Application.internetReachability ==
                NetworkReachability.NotReachable)
            {
                // クイック チェック
                // もしインターネット接続が無ければ、NotReachable にセットされます。
                Debug.LogError("オフライン: インターネットに接続されていません");
                // The reachability flag only rules out having no network at all, so a reachable
                // result still goes on to the HTTP probe.
                offlineNoticeText.gameObject.SetActive(true);
                yield break;
            }

            // Google のステータスチェック用のURL (204 No Content を返す軽量サイト)
            using (UnityWebRequest webRequest = UnityWebRequest.Get(connectivityTestURL))
            {
                // タイムアウトを有効化（2秒でタイムアウト）
                webRequest.timeout = 2;

                // リクエスト送信
                yield return webRequest.SendWebRequest();

                // リクエスト結果を確認
                if (webRequest.result == UnityWebRequest.Result.Success)
                {
                    // Reached only when the probe finishes inside the two-second timeout without a
                    // network or HTTP error.
                    Debug.Log($"オンライン: バージョン情報を取得します");

                    // 前回に収集したバージョン情報との比較

                    StartCoroutine(GetVersionInfo());

                    // アクセスログの送信

                    Debug.Log($"オンライン: アクセスログを送信します");
                    // Started alongside GetVersionInfo without waiting for it, so the log is sent
                    // whatever the version check finds.
                    StartCoroutine(SendLogStamp());
                }
                else
                {
                    Debug.LogError("オフライン: ネットワーク接続を確認してください");
                    offlineNoticeText.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// GETs /api/version for appName and reads a JSON body with version and build fields into
        /// VersionData.
        /// </summary>
        private IEnumerator GetVersionInfo()
        {
            // データ送信のメッセージを構築
            string getRequest = $"{serverURL}/api/version?name={appName}";
            
            // サーバへのリクエスト
            using (UnityWebRequest webRequest = UnityWebRequest.Get(getRequest))
            {
                // リクエストを送信して待つ
                yield return webRequest.SendWebRequest();

                // リクエスト結果を確認
                if (webRequest.result == UnityWebRequest.Result.Success)
                {
                    // レスポンスのJSONデータ
                    var response = JsonUtility.FromJson<VersionData>(webRequest.downloadHandler.text);

                    // バージョンとビルド番号を取得
                    Debug.Log($"バージョン: {response.version}");
                    // If build is missing or not all digits, long.Parse below throws and ends this
                    // coroutine before the comparison.
                    Debug.Log($"ビルド番号: {response.build}");
                        
                    // 現在のアプリケーションバージョン / ビルド番号を取得
                    Debug.Log("Current: " + BuildInfo.BuildTime +  ": Latest: " +  long.Parse(response.build));                        
                        
                    // 現在のビルド番号がサーバーのビルド番号以上であれば最新バージョン
                    if (long.Parse(BuildInfo.BuildTime) >= long.Parse(response.build))
                    {
                        // An equal stamp also counts as latest; since both stamps are
                        // yyyyMMddHHmmss, a later build always has the larger number.
                        Debug.Log("This app is the latest verison.");
                        // 最新バージョンの場合はパネルを表示しない
                        updateCautionPanel.SetActive(false);
                    }
                    // アプリケーションのバージョン / ビルド時刻が古い場合
                    else
                    {
                        Debug.Log("This app is the old verison.");
                        // 文字列整形
                        var curBuildNo = FormatBuildNo(BuildInfo.BuildTime);
                        // This line shows Application.version, while the main label uses
                        // BuildInfo.Version.
                        curVerText.text = "現在のバージョン Ver " + Application.version + " Build No. " + curBuildNo;

                        // If the server's build is not in the 14-digit form, the build part of
                        // this label stays blank.
                        string newBuildNo = FormatBuildNo(response.build);
                        newVerText.text = "新しいバージョン Ver " + response.version + " Build No. " + newBuildNo;

                        // 古いバージョンの場合は、警告メッセージパネルを表示
                        updateCautionPanel.SetActive(true);

                        // Loops forever: DOMoveY moves the arrow to 100 above the cached Y over
                        // one second, then Restart snaps it back; SetLink ends the tween along
                        // with arrowImage.
                        StartArrowAnimation();
                    }
                }
                // エラーが発生した場合
                else
                {
                    Debug.LogError("エラー: " + webRequest.responseCode + " - " + webRequest.error);
                }
            }
        }
        private float GetRefreshRate()
        {
            // Returns the display refresh rate as numerator over denominator, for example 60000 /
            // 1001 ≈ 59.94; it is not a measured frame rate.
            Resolution res = Screen.currentResolution;
            // refreshRateRatio は RefreshRate 構造体を返します
            return (float)res.refreshRateRatio.numerator / (float)res.refreshRateRatio.denominator;
        }

        // UIボタンイベント
        // Editor で UIボタンイベントのセットを行います。
        public void OnButtonClicked(Button button)
        {
            // Matches the button by GameObject name, so renaming it in the scene disables this
            // branch; other buttons do nothing.
            if (button.name == "OKButton")
            {
                // Needs SetAppInfo to have cached _audioSource first.
                _audioSource.PlayOneShot(audioClip);   
                updateCautionPanel.SetActive(false);
                // Disabled after one press, so the sound and dismissal happen once.
                button.interactable = false;
            }
        }
        
        // 矢印アニメーション（インポートしたDOTweenの機能を使用）
        private void StartArrowAnimation()
        {
            // arrowImage を 100 上昇させる動きを繰り返します
            arrowImage.transform.DOMoveY(_arrowInitPositionY + 100, 1)
                .SetLoops(-1, LoopType.Restart).SetLink(arrowImage);
        }
        
        // サーバへのアクセスログを送信
        private IEnumerator SendLogStamp()
        {
            // 送信先
            string postAddress = $"{serverURL}/access_infos";

            // 送信するデータ
            var dic = new Dictionary<string, string>();
            // Each value is sent as a form string under these keys.
            dic.Add("app_name", appName);
            dic.Add("app_version", BuildInfo.Version);
            dic.Add("build_no", BuildInfo.BuildTime);
            dic.Add("user_name", Environment.UserName);
            dic.Add("width", $"{Screen.width}");
            dic.Add("height", $"{Screen.height}");
            dic.Add("computer_name", Environment.MachineName);  // コンピューター名を追加
            dic.Add("os", SystemInfo.operatingSystem);                 // OS情報を追加
            dic.Add("cpu", SystemInfo.processorType);                  // CPU情報を追加
            // PROCESSOR_ARCHITECTURE is a Windows environment variable; where it is unset, an
            // empty string is sent instead of null.
            dic.Add("cpu_architecture", Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE") ?? "");      // CPU アーキテクチャ（x86, x64 など）
            dic.Add("gpu", SystemInfo.graphicsDeviceName);             // GPU 名を取得
            dic.Add("gpu_api", SystemInfo.graphicsDeviceType.ToString());  // 使用している API（DirectX, OpenGL など）
            // systemMemorySize is already reported in MB.
            dic.Add("memory", $"{SystemInfo.systemMemorySize}MB");     // システムメモリ（総量）
            // Example: 52428800 bytes / 1048576 = 50.00MB.
            dic.Add("memory_usage", $"{(Profiler.usedHeapSizeLong / (float) Mega):0.00}MB");  // 使用中メモリ
            // ToString uses the current culture, so some locales send a comma as the decimal
            // separator.
            dic.Add("fps", GetRefreshRate().ToString());     
            
            // フォームデータとして POST 送信するための Payload を準備
            WWWForm form = new WWWForm();
            foreach (KeyValuePair<string, string> post_arg in dic)
            {
                form.AddField(post_arg.Key, post_arg.Value);
            } 

            // アクセスログの送信
            using (UnityWebRequest webRequest = UnityWebRequest.Post(postAddress, form))
            {
                // A failed post is only logged and not retried.
                yield return webRequest.SendWebRequest();

                if (webRequest.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("エラー: " + webRequest.error);
                }
                else
                {
                    Debug.Log("送信成功: " + webRequest.downloadHandler.text);
                }
            }
        }
    }
}
