/*
 * Treats the installation as new while the Akten table holds fewer than three rows: two rows give
 * true, three give false.
 */
namespace SeldaRen
{
  using System.Linq;
  using BusinessModel;
  using Evvovio.Data;
  using Evvovio.Data.Extensions;
  using Evvovio.License;

  public class NewInstallationPlausibilityCheck : INewInstallationPlausibilityCheck
  {
    private readonly IDataContextFactory<IEvvovioContext> dataContextFactory;

    public NewInstallationPlausibilityCheck(IDataContextFactory<IEvvovioContext> dataContextFactory)
    {
      this.dataContextFactory = dataContextFactory;
    }

    public bool IsNewInstallation()
    {
      using var context = dataContextFactory.CreateContext();
      context.DisableLazyLoadingTemporary();
      return context.Akten.Count() < 3;
    }
  }
}
