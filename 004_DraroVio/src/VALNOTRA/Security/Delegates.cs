/*
 * Progress callback for crypto work: the current value between min and max.
 */
namespace VALNOTRA.Security
{
    public delegate void CryptoProgressCallBack(int min, int max, int value);
}
