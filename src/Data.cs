/*
 * Maps an index to one of eight constant video addresses through GetURL.
 */
using UnityEngine;

public static class Data
{
	private const string pfUrl = "https://www.youtube.com/watch?v=fHsTzypdDow";
	private const string dsUrl = "https://www.youtube.com/watch?v=2-kulHy1yyI";
	private const string twUrl = "https://www.youtube.com/watch?v=9bX2FI3_jhQ";
	private const string puUrl = "https://www.youtube.com/watch?v=T1Je_PkqWL0";
	private const string pfpUrl = "https://www.youtube.com/watch?v=-bCBjRKdFX8";
	private const string dspUrl = "https://www.youtube.com/watch?v=v_xEYqu3hDw";
	private const string twpUrl = "https://www.youtube.com/watch?v=koz08Z9352Y";
	private const string pupUrl = "https://www.youtube.com/watch?v=e30KMvm5HtA";

	public static string GetURL(int i)
	{
        string url;
        // Indices 0 to 7 each pick their own address; any other value, negatives included, falls
        // back to the address for index 0.
        switch (i)
		{
			case 0: url = pfUrl;
			break;
			case 1: url = dsUrl;
			break;
			case 2: url = twUrl;
			break;
			case 3: url = puUrl;
			break;
			case 4: url = pfpUrl;
			break;
			case 5: url = dspUrl;
			break;
			case 6: url = twpUrl;
			break;
			case 7: url = pupUrl;
			break;
			default: url = pfUrl;
			break;
		}
		return url;
	}
}
