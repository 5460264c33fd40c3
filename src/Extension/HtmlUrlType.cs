/*
 * The kinds of URL resource found in HTML, such as media, stylesheets, scripts and links.
 */
namespace PelvoNia.Extension
{
    public enum HtmlUrlType
    {
        Image,
        Audio,
        Video,
        Css,
        Javascript,
        Link,
        Anchor

       
    }
}
