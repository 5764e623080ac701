using OEMFDTContainer.Controls;
using OEMFDTContainer.Runtime.Callbacks;

namespace MELVIRIX.FDConfigurator.Forms
{
    /// <summary>
    /// DTM画面
    /// </summary>
    /// <remarks>
    /// The window ProjectView.OpenWindow hands to the application through ShowDtmUIEvent. The
    /// caption is the tag followed by the title; the DTM puts its user interface into it with
    /// SetUserInterface.
    /// </remarks>
    public class DtmUI : UserControlHostWindow
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="dtmId">フレームワーク内でDTMが使用する一意の識別子</param>
        /// <param name="functionId">UI 関数の識別子</param>
        /// <param name="name">DTMのタグ</param>
        /// <param name="title">タイトル(区切り文字＋キャプション)</param>
        /// <param name="callback">開いたウィンドウからのイベント用に呼び出し元で実装された関数コールバック</param>
        /// <param name="sizable">ウィンドウのサイズ変更が可能かどうか</param>
        public DtmUI(string dtmId, string functionId, string name, string title, IEnvironmentWindowCallback callback, bool sizable)
            : base(dtmId, name + title, sizable, callback)
        {
            this.FunctionId = functionId;
            this.TagName = name;
            this.Title = title;
        }

        /// <summary>
        /// UI 関数の識別子
        /// </summary>
        public string FunctionId { get; }

        /// <summary>
        /// DTMのタグ
        /// </summary>
        public string TagName { get; }

        /// <summary>
        /// タイトル
        /// </summary>
        public string Title { get; }
    }
}
