/*
 * Holds one maker link found by search, with its position and the length of the search queue, plus
 * optional snippet data. The first constructor leaves searchInfo null, and the second one sets it.
 */
using Belbetra;

public class ManufacturerFindedData
{
    public ManufacturerLink ml;
    public int searchQueueNum;
    public int searchQueueLength;
    public ItemInfo searchInfo;

    public ManufacturerFindedData(ManufacturerLink _ml, int _searchQueueNum, int _searchQueueLength)
    {
        ml                  = _ml;
        searchQueueNum      = _searchQueueNum;
        searchQueueLength   = _searchQueueLength;
        searchInfo          = null;
    }

    public ManufacturerFindedData(ManufacturerLink _ml, ItemInfo _searchInfo, int _searchQueueNum, int _searchQueueLength)
    {
        ml                  = _ml;
        searchQueueNum      = _searchQueueNum;
        searchQueueLength   = _searchQueueLength;
        searchInfo          = _searchInfo;
    }
}
