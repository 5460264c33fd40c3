/*
 * String key constants for widget, post, page, comment, layout, user and pagination values,
 * gathered in one class so that code storing a value and code reading it use the same key.
 */
namespace PelvoNia.BloggerDotCore
{
    public class WidgetData
    {
        public const string LabelKey = "_WidgetLabelKey";
        public const string PostDataKey = "_WidgetPostDataKey";
        public const string TitleKey= "_TitleKey";
        public const string KeyWordsKey= "_KeywordKey";
        public const string DescriptionKey= "_DescriptionKey";
        public const string LabelNameKey= "_LabelNameKey";
        public const string PostIdKey = "_PostIdKey";
        public const string PostBodyKey= "_PostBodykey";
        public const string PaginationKey = "_PaginationKey";
        public const string PageDataKey = "_PageDataKey";
        public const string PageKey = "_PageKey";
        /// <summary>
        /// Values do not always follow the constant names; this one is "_CommntDataKey". Because
        /// these are const fields, their values are compiled into every caller, so a changed value
        /// reaches only code that is rebuilt.
        /// </summary>
        public const string CommentDataKey = "_CommntDataKey";
        public const string CommentKey = "_CommentKey";
        public const string WidgetsKey = "_WidgetKey";
        public const string LayoutKey = "_LayoutKey";
        public const string UserNameKey = "_UserNameKey";
        public const string CommentCountKey = "_CommentCountKey";
        public const string IsNextKey = "_IsNextKey";
        public const string IsPrevKey = "_IsPrevKey";
        public const string ReturnUrlkey = "_ReturnUrlKey";
        public const string ForgeryToken = "_ForgeryTokenKey";
    }
}
