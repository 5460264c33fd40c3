/*
 * The kinds of template page, from index and landing to error and custom pages, each with a
 * readable Description.
 */
using System;
using System.ComponentModel;

namespace PelvoNia.BloggerDotCore
{
    public enum TemplateType
    {
        [Description("Index Page")]
        Index,
        [Description("Landing Page")]
        Landing,
        [Description("Register Page")]
        Register,
        [Description("Login Page")]
        Login,
        [Description("Error Page")]
        Error,
        [Description("ReadMe Page")]
        ReadMe,
        [Description("Custom Page")]
        CustomPage
    }
}
