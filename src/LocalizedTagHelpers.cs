/*
 * Two tag helpers match script and link elements that carry a localized attribute, and run early,
 * at order -1000, without changing the output.
 */
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace Us.Core.FrameWork.BrateBex;

[HtmlTargetElement("script", Attributes = "localized")]
public class LocalizedScriptTagHelper : TagHelper
{
    /// <summary>
    /// Lower Order values run first, so -1000 puts this helper ahead of default-ordered helpers.
    /// </summary>
    public override int Order => -1000;


    public override void Process(TagHelperContext context, TagHelperOutput output)
    {
    }
}
[HtmlTargetElement("link", Attributes = "localized")]
public class LocalizedLinkTagHelper : TagHelper
{
    public override int Order => -1000;

    public override void Process(TagHelperContext context, TagHelperOutput output)
    {
    }
}
