/*
 * A search result for enablements that starts in Working status, described as Downloading, and
 * moves to Ok once an array is supplied. The array can come through the constructor or later
 * through EnablementInfoArrived. The switch to Ok is posted through MessageQueuePoster, so it
 * happens on the posting thread after the current call returns.
 */
namespace DalleZo.Avalanche.ESignalKitSuite
{
  using DalleZo.Utility;
  using DalleZo.Avalanche;
  using DalleZo.Avalanche.CCS;
  using DalleZo.Avalanche.Utility;

  public class ESignalLiveEnablementInfoSearch : RefCountedStatusSource, LiveEnablementInfoSearch
  {
    EnablementInfo[] myEnablements;

    public ESignalLiveEnablementInfoSearch(EnablementInfo[] enablements) : 
      base(StatusCode.Working, new SimpleStatusDescription("Downloading"))
    {
      myEnablements = enablements;      
      // A null array leaves the search in Working status until EnablementInfoArrived supplies one.
      if (enablements != null)
        MessageQueuePoster.Post(new VoidFunction(OnSearchFinished));
    }

    public void EnablementInfoArrived(EnablementInfo[] enablements)
    {
      myEnablements = enablements;      
      MessageQueuePoster.Post(new VoidFunction(OnSearchFinished));
    }
     
    public void CancelSearch()
    {
    }

    public EnablementInfo[] Hits 
    { 
      get 
      { 
        return myEnablements; 
      } 
    }
    
    protected void OnSearchFinished()
    {
      SetStatusAsync(StatusCode.Ok, new SimpleStatusDescription("Ok"));
    }

    protected override void dispose()
    {
    }
  }
}
