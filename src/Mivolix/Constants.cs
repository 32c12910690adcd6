namespace Mivolix
{
    /// <summary>
    /// アクションで使用する定数を定義します。
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// メール アクションの種類を識別するGUIDです。
        /// </summary>
        public const string MAIL_ACTION_TYPE_ID = "{2a74683e-85f4-4c6b-bb5a-7d7bf48369d3}";
    }
}
