using UnityEngine;
using System.Collections;

public class StaticData : MonoBehaviour {

	// ----------------------------------------------------

	// 정적 데이터는 게임과 함께 배포된다 (Resources). 타이틀이 뜬 뒤에 파싱한다.
	public void SetStaticFileFromCdn()
	{
		StartCoroutine(LoadStaticFile());
	}

	// TitleManager.Awake에서 불리므로, Extern.InitVariable과 TitleManager.Start가 끝난 다음 프레임까지 기다린다.
	IEnumerator LoadStaticFile()
	{
		yield return null;

		// 해시가 비어 있는 테이블은 배포되지 않은 것
		JsonParse parse = JsonParse.GetInstance();
		foreach (string key in parse.GetHashKey())
		{
			if (parse.GetHashValue(key).Length == 0)
			{
				Debug.LogError("StaticData: not found " + key);
			}
		}

		Extern.InitParse();
	}
}
