namespace SeldaRen
{
  using System.Linq;
  using BusinessModel;
  using Data;
  using Data.Extensions;
  using License;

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
      // Fewer than three Akten counts as a new installation; zero, one or two all return true.
      return context.Akten.Count() < 3;
    }
  }
}
