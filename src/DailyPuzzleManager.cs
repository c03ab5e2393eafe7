using UnityEngine;
using System;


public static class DailyPuzzleManager
{
	#region Variables
	public static bool DailyPuzzleOpenNow;

	public static int MondayRankFactorID = 1;
	public static int TuesdayRankFactorID = 9;
	public static int WednesdayRankFactorID = 3;
	public static int ThursdayRankFactorID = 4;
	public static int FridayRankFactorID = 5;
	public static int SaturdayRankFactorID = 6;
	public static int SundayRankFactorID = 7;

	//랭킹 서버 주소
	public static string leaderboardAPIURL = "https://api-leaderboard.cloud.toast.com";
	//랭킹 서버 앱 아이디
	public static string leaderboardAppKey = "YOUR_LEADERBOARD_APP_KEY";

	public static readonly string DummyClearCutUserId = "dummy_clear_cut";
	//최대 점수
	public static int DailyPuzzleScoreMax = 8640000;
	//클리어 컷 점수(더미데이터)
	public static int DailyPuzzleClearCutScore = 8640000;
	//클리어하지 못했을 때 넣어줄 점수
	public static int DailyPuzzleNotClearScore = 8640010;
	//일일 퍼즐 공개 조건 완료 개수
	public static readonly int DailyPuzzleOpenClearCut = 45;

	private static readonly string DailyPuzzleVisitKey = "DAILY_PUZZLE_VISIT";
	//한 번에 받아올 랭크 수
	private static int rankNumMax = 200;
	#endregion

	#region Properties
	//일일 퍼즐을 열 수 있나
	public static bool IsDailyPuzzleOpen { get { return UserData.Instance.TotalClear >= DailyPuzzleOpenClearCut; } }
	//오늘 아직 일일 퍼즐을 하지 않았나
	//내 랭크가 0이라는건 오늘 안해봤다
	public static bool TodayPlayedYet { get; private set; }
	//오늘 내 랭크
	public static int Rank { get; private set; }
	//오늘 플레이 한 총 사람 수
	public static int TotalCount { get; private set; }
	//오늘 내 점수
	public static int Score { get; private set; }
	//오늘 내 이전 점수
	public static int LastScore { get; private set; }
	//오늘 전 세계 평균 기록
	public static int WorldAverage { get; private set; }
	//오늘 가장 높은 순위 기록 (1위)
	public static int FirstScore { get; private set; }
	//일일 퍼즐 Clear 개수
	public static int ClearCount { get; private set; }
	//일일 퍼즐 진입 했는지
	public static bool DailyPuzzleVisit
	{
		get
		{
			return PlayerPrefs.GetInt(DailyPuzzleVisitKey, 0) > 0;
		}
		set
		{
			PlayerPrefs.SetInt(DailyPuzzleVisitKey, value == true ? 1 : 0);
		}
	}

	//날짜별 퍼센트 계산
	public static string PercentText
	{
		get
		{
			if (TotalCount > 0)
			{
				float value = (float)(Rank - 1) / (float)TotalCount * 100.0f;
				if (value < 0.1f)
				{
					value = 0.1f;
				}
				return string.Format("{0:0.0}%", value);
			}
			return "-";
		}
	}
	public static float Percent
	{
		get
		{
			if (TotalCount > 0)
			{
				float value = (float)(Rank - 1) / (float)TotalCount * 100.0f;
				if (value < 0.1f)
				{
					value = 0.1f;
				}
				return value;
			}

			return 100.0f;
		}
	}

	#endregion

	#region Event Delegate
public static Action RankChanged;		//오늘 내 랭크
	public static Action ScoreChanged;	//오늘 내 점수
	public static Action TotalCountChanged;	//오늘 플레이 한 총 사람 수
	public static Action ClearCountChanged;	//오늘 일일 퍼즐 클리어 한 사람 수
	public static Action WorldAverageChanged;	//오늘 전세계 평균 기록
	public static Action FirstScoreChanged;	//1위 기록
	#endregion

	#region Public
	//시간(float->초) => 점수(int->100분의 1초) 변환
	public static int TimeToScore(float time)
	{
		return (int)(time * 100.0f);
	}

	//점수 => 시간 문자열
	public static string ScoreToTimeStrSimple(int score)
	{
		int min = score / 60 / 100;
		int sec = (score - (min * 60 * 100)) / 100;
		int milli = score - (min * 60 * 100) - (sec * 100);

		return string.Format("{0:00}:{1:00}.{2:00}",
			min, sec, milli);
	}
	//점수 => 시간 문자열
	public static string ScoreToTimeStr(int score, float size)
	{
		int min = score / 60 / 100;
		int sec = (score - (min * 60 * 100)) / 100;
		int milli = score - (min * 60 * 100) - (sec * 100);

		return string.Format("{0:00}:{1:00}.<size={2}>{3:00}</size>",
			min, sec, size, milli);
	}

	//가진 정보 초기화하기
	public static void Init()
	{
		Reset();
	}
	//가진 정보 초기화하기
	public static void Reset()
	{
		TodayPlayedYet = false;
		TotalCount = 0;
		Score = 0;
		LastScore = 0;
		WorldAverage = 0;
		FirstScore = 0;
		Rank = 0;
		ClearCount = -1;

		//동기화가 됐느냐에 따라 CheckMyRank
		if (TimeManager.Instance.IsSync)
		{
			CheckMyRank();
		}
		else
		{
			TimeManager.Instance.AddSyncAfterDelegate(time =>
			{
				CheckMyRank();
			});
		}
	}

	//퍼즐 클리어시 일일 퍼즐에 등록
	public static void ClearDailyPuzzle(string dateStr)
	{
		UserData.Instance.ClearDailyPuzzle(dateStr);

		if (UserData.Instance.DailyPuzzleClearCount >= 10)
		{
			//업적 - 일일 첫 클리어
			GameAchievementManager.SendAchievement(PlatformDependent.ACHIEVEMENT_DAILY_CLEAR_FIRST, 100.0f);
			///업적 - 일일 5회 클리어
			GameAchievementManager.SendAchievement(PlatformDependent.ACHIEVEMENT_DAILY_CLEAR_5TH, 100.0f);
			//업적 - 일일 10회 클리어
			GameAchievementManager.SendAchievement(PlatformDependent.ACHIEVEMENT_DAILY_CLEAR_10TH, 100.0f);
		}
		else if (UserData.Instance.DailyPuzzleClearCount >= 5)
		{
			//업적 - 일일 첫 클리어
			GameAchievementManager.SendAchievement(PlatformDependent.ACHIEVEMENT_DAILY_CLEAR_FIRST, 100.0f);
			//업적 - 일일 5회 클리어
			GameAchievementManager.SendAchievement(PlatformDependent.ACHIEVEMENT_DAILY_CLEAR_5TH, 100.0f);

			float percent = (float)UserData.Instance.DailyPuzzleClearCount / 10.0f * 100.0f;
			//업적 - 일일 10회 클리어
			//혹시 몰라서 일단 0 올리고
			GameAchievementManager.SendAchievement(PlatformDependent.ACHIEVEMENT_DAILY_CLEAR_10TH, 0.0f);
			//수치 올려두고
			GameAchievementManager.SendAchievement(PlatformDependent.ACHIEVEMENT_DAILY_CLEAR_10TH, percent);
		}
		else if (UserData.Instance.DailyPuzzleClearCount >= 1)
		{
			//업적 - 일일 첫 클리어
			GameAchievementManager.SendAchievement(PlatformDependent.ACHIEVEMENT_DAILY_CLEAR_FIRST, 100.0f);

			float percent = (float)UserData.Instance.DailyPuzzleClearCount / 5.0f * 100.0f;
			//업적 - 일일 5회 클리어
			//혹시 몰라서 일단 0 올리고
			GameAchievementManager.SendAchievement(PlatformDependent.ACHIEVEMENT_DAILY_CLEAR_5TH, 0.0f);
			//수치 올려두고
			GameAchievementManager.SendAchievement(PlatformDependent.ACHIEVEMENT_DAILY_CLEAR_5TH, percent);
		}
	}

	//일일퍼즐 기록 관련 업적 체크
	public static void CheckRecordAchievement()
	{
		//1등 업적
		if (Rank == 1)
		{
			//업적 - 순정 1위
			GameAchievementManager.SendAchievement(PlatformDependent.ACHIEVEMENT_DAILY_1ST, 100.0f);
		}

		float percent = Percent;
		//상위 5% 업적
		if (percent < 5.1f)
		{
			//업적 - 순위 상위 5%
			GameAchievementManager.SendAchievement(PlatformDependent.ACHIEVEMENT_DAILY_5PERCENT, 100.0f);
			//업적 - 순위 상위 10%
			GameAchievementManager.SendAchievement(PlatformDependent.ACHIEVEMENT_DAILY_10PERCENT, 100.0f);
		}
		//상위 10% 업적
		else if (percent < 10.1f)
		{
			//업적 - 순위 상위 10%
			GameAchievementManager.SendAchievement(PlatformDependent.ACHIEVEMENT_DAILY_10PERCENT, 100.0f);
		}
	}

	//오늘 점수 체크하기 -> Rank 쿼리로 불러와줌
	public static void CheckMyRank()
	{
		//오늘 요일에 맞는 factor id 가져오기
		int factorID = FactorIdFromDayOfWeek(TimeManager.Instance.SynchronizedTime.DayOfWeek);

		//id에 맞는 오늘 랭크를 확인
		string userId = UserData.UserId;
		string getLeaderBoardRankURI = leaderboardAPIURL + "/leaderboard/v2.0/appkeys/" + leaderboardAppKey + "/factors/" + factorID + "/users?userId=" + userId;

		NetworkManager.Instance.SendGetRequest(getLeaderBoardRankURI, CheckMyRankSuccessDelegate, CheckMyRankFailDelegate);

		//팩터 아이디로 전체 참가자 수
		string getLeaderBoardCountURI = leaderboardAPIURL + "/leaderboard/v2.0/appkeys/" + leaderboardAppKey + "/factors/" + factorID + "/user-count";
		NetworkManager.Instance.SendGetRequest(getLeaderBoardCountURI, TotalCountSuccessDelegate, TotalCountFailDelegate);

		CheckFirstScore();
	}

	//오늘 퍼스트 스코어
	public static void CheckFirstScore()
	{
		int factorID = FactorIdFromDayOfWeek(TimeManager.Instance.SynchronizedTime.DayOfWeek);

		//시작 1, 사이즈 1이면 1등 하나만 가져옴
		string getLeaderBoardRankRangeURI = leaderboardAPIURL + "/leaderboard/v2.0/appkeys/" + leaderboardAppKey + "/factors/" + factorID + "/users?start=" + 1 + "&size=" + 1;
		NetworkManager.Instance.SendGetRequest(getLeaderBoardRankRangeURI, CheckFirstScoreSuccessDelegate, CheckFirstScoreFailDelegate);
	}
	//퍼스트 스코어 받아오기 성공
	public static void CheckFirstScoreSuccessDelegate(string response)
	{
		ToastResponseRankRange rankResponse = JsonUtility.FromJson<ToastResponseRankRange>(response);

		if (rankResponse.header.isSuccessful)
		{
			if (rankResponse.userInfosByRange.userInfos.Count > 0)
			{
				FirstScore = rankResponse.userInfosByRange.userInfos[0].score;
			}
			else
			{
				FirstScore = 0;
			}

			if (FirstScoreChanged != null)
			{
				FirstScoreChanged();
			}
		}
	}
	//퍼스트 스코어 받아오기 실패
	public static void CheckFirstScoreFailDelegate(string error)
	{
		Debug.LogError(error);
	}

	//오늘 일일 퍼즐 클리어 한 사람 수
	public static void CheckClearCount()
	{
		int factorID = FactorIdFromDayOfWeek(TimeManager.Instance.SynchronizedTime.DayOfWeek);

		string getLeaderBoardRankURI = leaderboardAPIURL + "/leaderboard/v2.0/appkeys/" + leaderboardAppKey + "/factors/" + factorID + "/users?userId=" + DummyClearCutUserId;

		NetworkManager.Instance.SendGetRequest(getLeaderBoardRankURI, CheckClearRateSuccessDelegate, CheckClearRateFailDelegate);
	}
	//오늘 일일 퍼즐 클리어 한 사람 수 체크 성공
	private static void CheckClearRateSuccessDelegate(string response)
	{
		ToastResponseGetUserRank rankResponse = JsonUtility.FromJson<ToastResponseGetUserRank>(response);

		if (rankResponse.header.isSuccessful)
		{
			if (rankResponse.userInfo.rank > 0)
			{
				Debug.Log("[Dummy] Success : " + rankResponse.userInfo.rank);

				ClearCount = rankResponse.userInfo.rank - 1;

				if (ClearCountChanged != null)
				{
					ClearCountChanged();
				}

				CheckWorldAverage();
			}
			else
			{
				int factorID = FactorIdFromDayOfWeek(TimeManager.Instance.SynchronizedTime.DayOfWeek);
				ClearCount = -1;
				SendDummy(factorID);
			}
		}
		else
		{
			Debug.Log("[Dummy] Failed1\n" + response);
		}
	}
	//오늘 일일 퍼즐 클리어 한 사람 수 체크 실패
	private static void CheckClearRateFailDelegate(string error)
	{
		Debug.Log("[Dummy] Failed2 : " + error);
	}


	//내 점수 랭크 받아오기 성공
	private static void CheckMyRankSuccessDelegate(string response)
	{
		ToastResponseGetUserRank rankResponse = JsonUtility.FromJson<ToastResponseGetUserRank>(response);

		if (rankResponse.header.isSuccessful)
		{
			//가져온 오늘 랭크가 0이면 아직 오늘 점수를 안보낸거고..
			if (rankResponse.userInfo.rank > 0)
			{
				TodayPlayedYet = false;
			}
			else
			{
				TodayPlayedYet = true;
			}

			LastScore = Score;

			Score = rankResponse.userInfo.score;
			Rank = rankResponse.userInfo.rank;

			//이벤트 delegate 불러줌
			if (RankChanged != null)
			{
				RankChanged();
			}
			if (ScoreChanged != null)
			{
				ScoreChanged();
			}
		}
	}
	//내 점수 랭크가 받아와지지 않았을 때
	private static void CheckMyRankFailDelegate(string error)
	{
		Debug.LogError(error);
	}
	//전체 참가자 수 받아오기 성공
	private static void TotalCountSuccessDelegate(string response)
	{
		ToastResponseGetTotalCount totalCountResponse = JsonUtility.FromJson<ToastResponseGetTotalCount>(response);

		if (totalCountResponse.header.isSuccessful)
		{
			TotalCount = totalCountResponse.resultInfo.totalCount;

			if (TotalCountChanged != null)
			{
				TotalCountChanged();
			}

			CheckClearCount();
		}
	}
	//전체 참가자 수 받아오기 실패
	private static void TotalCountFailDelegate(string error)
	{
		Debug.LogError(error);
	}

	//월드 레코드 체크하기
	private static void CheckWorldAverage()
	{
		int factorID = FactorIdFromDayOfWeek(TimeManager.Instance.SynchronizedTime.DayOfWeek);

		if (ClearCount <= 0)
		{
			return;
		}

		//클리어 인원이 많으면 3/4 지점부터 rankNumMax명을 샘플로 가져옴
		int start = 1;
		if (ClearCount > rankNumMax)
		{
			start += (ClearCount - rankNumMax) * 3 / 4;
		}

		string getLeaderBoardRankRangeURI = leaderboardAPIURL + "/leaderboard/v2.0/appkeys/" + leaderboardAppKey + "/factors/" + factorID + "/users?start=" + start + "&size=" + rankNumMax;

		NetworkManager.Instance.SendGetRequest(getLeaderBoardRankRangeURI, CheckWorldAverageSuccessDelegate, CheckWorldAverageFailDelegate);
	}
	//월드 레코드 체크하기
	private static void CheckWorldAverageSuccessDelegate(string response)
	{
		ToastResponseRankRange rankResponse = JsonUtility.FromJson<ToastResponseRankRange>(response);

		if (rankResponse.header.isSuccessful)
		{
			int totalScore = 0;
			int listCount = rankResponse.userInfosByRange.userInfos.Count;
			int hitCount = 0;
			for (int i = 0; i < listCount; ++i)
			{
				int score = rankResponse.userInfosByRange.userInfos[i].score;
				if (score < DailyPuzzleScoreMax)
				{
					totalScore += score;
					hitCount++;
				}
			}

			if (hitCount > 0)
			{
				WorldAverage = totalScore / hitCount;
			}
			else
			{
				WorldAverage = 0;
			}

			if (WorldAverageChanged != null)
			{
				WorldAverageChanged();
			}
		}
	}
	//월드 레코드 체크하기 실패
	private static void CheckWorldAverageFailDelegate(string error)
	{
		Debug.LogError(error);
	}

	//테스트를 위한 오늘 점수 리셋
	public static void ResetForTest()
	{
		if (!TimeManager.Instance.IsSync)
		{
			MainUI.Instance.CommonPopupUI.ShowPopup("Time sync error");
			return;
		}


		DateTime time = TimeManager.Instance.SynchronizedTime;
		string dateStr = time.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);

		StageManager.SetDailyPuzzlePlayCount(dateStr, 0);

		Rank = 0;
		Score = 0;
		LastScore = 0;
		TodayPlayedYet = true;

		if (ScoreChanged != null)
		{
			ScoreChanged();
		}

		if (RankChanged != null)
		{
			RankChanged();
		}
	}

	//일일 퍼즐 오늘 기록 보내기 Rank 시스템
	public static void SendRank(DayOfWeek dayOfWeek, int score)
	{
		int factorID = FactorIdFromDayOfWeek(dayOfWeek);

		string userId = UserData.UserId;
		string postUri = leaderboardAPIURL + "/leaderboard/v2.0/appkeys/" + leaderboardAppKey + "/factors/" + factorID + "/users/" + userId + "/score";
		string postData = "{\"score\":" + score + ",\"transactionId\": 0}";

		Debug.Log("[Send Rank] score : " + score + ", json : " + postData);
		NetworkManager.Instance.SendPostRequest(postUri, postData, msg => {
			Debug.Log("[Send Rank] success : " + msg);
		}, error =>
		{
			Debug.Log("[Send Rank] fail : " + error);
		});
	}

	//더미 클리어 데이터 만들기
	public static void SendDummy(int factorId)
	{
		string postUri = leaderboardAPIURL + "/leaderboard/v2.0/appkeys/" + leaderboardAppKey + "/factors/" + factorId + "/users/" + DummyClearCutUserId + "/score";
		string postData = "{\"score\":" + DailyPuzzleClearCutScore + ",\"transactionId\": 0}";

		NetworkManager.Instance.SendPostRequest(postUri, postData, msg => {
			Debug.Log("[Send Dummy] success : " + msg);
		}, error =>
		{
			Debug.Log("[Send Dummy] fail : " + error);
		});
	}

	//일일 퍼즐 점수 보내기
	public static void SendRankAndUpdateRank(DayOfWeek dayOfWeek, int score, CommonPopupUI.voidDelNoArg successDel, CommonPopupUI.voidDelNoArg failDel)
	{
		int factorID = FactorIdFromDayOfWeek(dayOfWeek);
		string userId = UserData.UserId;
		string postUri = leaderboardAPIURL + "/leaderboard/v2.0/appkeys/" + leaderboardAppKey + "/factors/" + factorID + "/users/" + userId + "/score";
		string postData = "{\"score\":" + score + ",\"transactionId\": 0}";

		Debug.Log("[Send Rank] score : " + score + ", json : " + postData);
		NetworkManager.Instance.SendPostRequest(postUri, postData, msg =>
		{
			Debug.Log("[Send Rank] success : " + msg);

			UpdateUserRank(dayOfWeek, successDel, failDel);
		}, error =>
		{
			Debug.Log("[Send Rank] fail : " + error);
			MainUI.Instance.CommonPopupUI.ShowPopup(LanguageManager.Instance.GetText(CommonPopupUI.ErrorFailSendRecordStrKey),
			delegate
			{//재시도
				SendRankAndUpdateRank(dayOfWeek, score, successDel, failDel);
			}, failDel);
		});

		CheckFirstScore();
	}
	//유저 일일 순위 업데이트
	private static void UpdateUserRank(DayOfWeek dayOfWeek, CommonPopupUI.voidDelNoArg successDel, CommonPopupUI.voidDelNoArg failDel)
	{
		int factorID = FactorIdFromDayOfWeek(dayOfWeek);

		string userId = UserData.UserId;
		string getLeaderBoardRankURI = leaderboardAPIURL + "/leaderboard/v2.0/appkeys/" + leaderboardAppKey + "/factors/" + factorID + "/users?userId=" + userId;

		NetworkManager.Instance.SendGetRequest(getLeaderBoardRankURI, response =>
		{
			CheckMyRankSuccessDelegate(response);

			UpdateTotalCount(dayOfWeek, successDel, failDel);
		}, error =>
		{
			CheckMyRankFailDelegate(error);
			MainUI.Instance.CommonPopupUI.ShowPopup(LanguageManager.Instance.GetText(CommonPopupUI.ErrorFailSendUpdaterankStrKey),
			delegate
			{//재시도
				UpdateUserRank(dayOfWeek, successDel, failDel);
			}, failDel);
		});
	}
	//일일 퍼즐 전체 참가자 수 업데이트
	private static void UpdateTotalCount(DayOfWeek dayOfWeek, CommonPopupUI.voidDelNoArg successDel, CommonPopupUI.voidDelNoArg failDel)
	{
		int factorID = FactorIdFromDayOfWeek(dayOfWeek);

		string userId = UserData.UserId;
		string getLeaderBoardCountURI = leaderboardAPIURL + "/leaderboard/v2.0/appkeys/" + leaderboardAppKey + "/factors/" + factorID + "/user-count";
		NetworkManager.Instance.SendGetRequest(getLeaderBoardCountURI, response =>
		{
			TotalCountSuccessDelegate(response);

			if (successDel != null)
			{
				successDel();
			}
		}, error =>
		{
			TotalCountFailDelegate(error);
			MainUI.Instance.CommonPopupUI.ShowPopup(LanguageManager.Instance.GetText(CommonPopupUI.ErrorFailSendUpdaterankStrKey),
			delegate
			{//재시도
				UpdateTotalCount(dayOfWeek, successDel, failDel);
			}, failDel);
		});
	}

	//DayOfWeek에 맞는 FactorID를 얻어옵니다.
	public static int FactorIdFromDayOfWeek(DayOfWeek dayOfWeek)
	{
		switch (dayOfWeek)
		{
			case DayOfWeek.Monday:
				return MondayRankFactorID;
			case DayOfWeek.Tuesday:
				return TuesdayRankFactorID;
			case DayOfWeek.Wednesday:
				return WednesdayRankFactorID;
			case DayOfWeek.Thursday:
				return ThursdayRankFactorID;
			case DayOfWeek.Friday:
				return FridayRankFactorID;
			case DayOfWeek.Saturday:
				return SaturdayRankFactorID;
			case DayOfWeek.Sunday:
				return SundayRankFactorID;
		}

		throw new UnityEngine.UnityException("Unknown Day of Week");
	}

	//일일퍼즐이 가능하나?
	public static bool DailyPuzzlePossible
	{
		get
		{
			if (!TimeManager.Instance.IsSync)
			{
				return false;
			}
			DateTime time = TimeManager.Instance.SynchronizedTime;
			string dateStr = time.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
			//오늘 처음 하는 거인가?
			bool possible = (TodayPlayedYet && StageManager.DailyPuzzlePlayCount(dateStr) == 0);
			//오늘 스테이지 정보 다시 가져오나?
			if (!possible && UserData.Instance.IsDailyReset(dateStr))
			{
				possible = true;
			}
			return possible;
		}
	}

	//이동 수에 따른 난이도
	public static StageSetDifficulty GetDifficulty(int move)
	{
		if (move <= 10)
		{
			return StageSetDifficulty.Easy;
		}
		else if (move <= 25)
		{
			return StageSetDifficulty.Normal;
		}
		else if (move <= 35)
		{
			return StageSetDifficulty.Hard;
		}
		else if (move <= 50)
		{
			return StageSetDifficulty.Expert;
		}
		else
		{
			return StageSetDifficulty.Master;
		}
	}

	//공유용 gif 만들기
	public static void ShareGIF(string eventKeyToast, string eventKeyGameAnalytics)
	{
		if (GifManager.IsOn)
		{
			MainUI.Instance.IndicatorUI.ShowUI();
			//현재 퍼즐의 날짜를 갖고와서 파일명으로 만듬
			string dateStr = MainUI.Instance.Game.StageInfo.dateStr;
			string uniqueName = string.Format(RushHourHelper.DailyGifFilenameFormat, dateStr);
			string msg = string.Format(LanguageManager.Instance.GetText("DAILY_SHARE_COMMENT"), ScoreToTimeStrSimple(Score)) + "\n" + "http://hyperurl.co/brickscape";
			//몇수 클리어 했는지 넣어줌.
			int move = MainUI.Instance.Game.StageInfo.stage.move;
			//gif 공유하기
			GifManager.Instance.ShareGIF(uniqueName, msg, delegate
			{
				MainUI.Instance.IndicatorUI.HideUI();
			});
			//공유 이벤트 체크하기
			AnalyticsManager.Instance.DailyShareEvent(dateStr, move, eventKeyToast, eventKeyGameAnalytics);
			//일일 퍼즐 공유 업적 5초 후에 불러옴
			GameManager.Instance.DoAfterSecond(5.0f,
					delegate
					{
						//업적 - 일일 공유
						GameAchievementManager.SendAchievement(PlatformDependent.ACHIEVEMENT_DAILY_SHARE, 100.0f);
					});
		}
	}

	#endregion
}
