/*
 * Posts score records to a web endpoint from Unity coroutines and signs each request with a SHA-1
 * digest. CreateScoreRow and UpdateScoreRow format their arguments with the invariant culture and
 * join them in a fixed order. GenerateSecretHash appends the class's secret string to that joined
 * text and hashes it through SHA1Sum, and the digest is posted as the "manjento" field. Each
 * coroutine then polls the request once per frame and passes the response text and error to the
 * callback.
 */
using UnityEngine;
using System.Collections;
using System.Security.Cryptography;
using System.Globalization;

public class ServerConnection : MonoBehaviour
{
	public delegate void DownloadTextCallback(string sResult, string sError);
  private static float timeout = 99999999999.0f;
  
  private static string secretKey = "YOUR_SECRET_KEY";

  public static string servlet = "http://www.scoreserver.example/game/game.php";

  public static IEnumerator CreateScoreRow(int carId, int charId, DownloadTextCallback fn)
	{
    // The invariant culture makes the hashed text and the posted fields come out the same on any
    // locale.
    string id = carId.ToString(CultureInfo.InvariantCulture);
    string mCharId = charId.ToString(CultureInfo.InvariantCulture);
    string quality = QualityManager.Quality;

    // There are no separators between the parts, so carId 12 and charId 3 hash "123" followed by
    // the quality and then the secret string.
    string manjento = GenerateSecretHash(id + mCharId + quality);

		WWWForm form = new WWWForm();
    form.AddField("action", "createScoreRow");
    form.AddField("carId", id);    
    form.AddField("charId", mCharId);
    form.AddField("quality", quality);
    
    form.AddField("manjento", manjento);

		WWW w = new WWW(servlet, form);

    float time = 0.0f;
    // The wait ends when the request is done, or when the accumulated frame time passes timeout
    // while progress is still zero.
    while (!w.isDone && !(time > timeout && w.progress <= 0.0f))
    {
      time += Time.deltaTime;
      yield return 0;
    }

    yield return w;

    // Past the timeout, the callback gets empty data and the error "error" in place of the
    // request's results.
    if (fn != null)
      fn(!(time > timeout) ? w.data : "", !(time > timeout) ? w.error : "error");
  }

  public static IEnumerator UpdateScoreRow(int scoreId, float subscore1, float subscore2, float score, int racePosition, DownloadTextCallback fn)
	{
    string sId = scoreId.ToString(CultureInfo.InvariantCulture);
    string sSubscore1 = subscore1.ToString(CultureInfo.InvariantCulture);
    string sSubscore2 = subscore2.ToString(CultureInfo.InvariantCulture);
    string sScore = score.ToString(CultureInfo.InvariantCulture);
    string sRacePosition = racePosition.ToString(CultureInfo.InvariantCulture);

    // The hash input follows the same order as the posted fields: scoreId, subscore1, subscore2,
    // score, racePosition.
    string manjento = GenerateSecretHash(sId + sSubscore1 + sSubscore2 + sScore + sRacePosition);

		WWWForm form = new WWWForm();
    form.AddField("action", "updateScoreRow");
    form.AddField("scoreId", sId);    
    form.AddField("subscore1", sSubscore1);
    form.AddField("subscore2", sSubscore2);
    form.AddField("score", sScore);
    form.AddField("racePosition", sRacePosition);
    
    form.AddField("manjento", manjento);

		WWW w = new WWW(servlet, form);

    float time = 0.0f;
    while (!w.isDone && !(time > timeout && w.progress <= 0.0f))
    {
      time += Time.deltaTime;
      yield return 0;
    }

    yield return w;

    if (fn != null)
			fn(!(time > timeout) ? w.data : "", !(time > timeout) ? w.error : "error");
	}

  public static string GenerateSecretHash(string s)
  {
    return SHA1Sum(s + secretKey);
  }

  public static string SHA1Sum(string strToEncrypt)
  {
    System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
    byte[] bytes = ue.GetBytes(strToEncrypt);
    
    // hash bytes
    SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
    byte[] hashBytes = sha1.ComputeHash(bytes);

    // Convert the hash bytes to a string (base 16)
    string hashString = System.BitConverter.ToString(hashBytes).Replace("-", string.Empty).ToLower();

    // Twenty hash bytes already give 40 lowercase hex characters.
    return hashString.PadLeft(40, '0');
  }

  /// <summary>
  /// This overload hashes the given bytes as they are, without appending the secret string.
  /// </summary>
  public static string SHA1Sum(byte[] bytes)
  {
    // hash bytes
    SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
    byte[] hashBytes = sha1.ComputeHash(bytes);

    // Convert the hash bytes to a string (base 16)
    string hashString = System.BitConverter.ToString(hashBytes).Replace("-", string.Empty).ToLower();

    return hashString.PadLeft(40, '0');
  }
}
