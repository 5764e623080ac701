using System;

namespace MELVIRIX.FDConfigurator.ViewControls
{
    /// <summary>
    /// プロジェクト表示画面の例外
    /// </summary>
    public class ProjectViewException : Exception
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="message">メッセージ</param>
        public ProjectViewException(string message)
            : base(message)
        {
        }
    }
}
