/*
 * The four layout regions, each with a Description giving its display text.
 */
using System.ComponentModel;

namespace PelvoNia.BloggerDotCore
{
    public enum LayoutEnum
    {
        [Description("Top Layout")]
        Top,
        [Description("Left Layout")]
        Left,
        [Description("Bottom Layout")]
        Bottom,
        [Description("Right Layout")]
        Right

    }



}
