/*
 * Page model for the not-found page. At construction it collects every registered plug-in that
 * implements IWebAppPlugin into WebApps for the page to use.
 */
using Evvovio.PlugIns.AspNetCore;
using SeldaRen.Startup.Extensions;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace SeldaRen.Pages
{
  using System.Collections.Generic;
  using System.Linq;
  using PlugIns;

  public class Page404 : PageModel
  {
    private readonly IPlugInService pluginService;

    public Page404(IPlugInService pluginService)
    {
      this.pluginService = pluginService;
      this.WebApps = this.pluginService.PlugIns.OfType<IWebAppPlugin>().ToList();
    }

    public IEnumerable<IWebAppPlugin> WebApps { get; set; }

    public void OnGet()
    {
    }
  }
}
