/*
 * Plain serializable classes for Unity's serializer to fill from leaderboard JSON replies. Each
 * reply holds a header, a transactionId and a payload: one user's rank, the total count, or a list
 * of users in a range. Field names must match the reply's keys.
 */
using System.Collections.Generic;
using UnityEngine;

// Rank register
[System.Serializable]
public class ToastResponseHeader
{
	public int resultCode;
	public string resultMessage;
	public bool isSuccessful;
}

// Rank get user rank
[System.Serializable]
public class ToastResponseRankUserInfo
{
	public int resultCode; 
	public string userId;
	public int score;
	public int rank;
	public int preRank;
	public string extra;
	public string date;
}

[System.Serializable]
public class ToastResponseGetUserRank
{
	public ToastResponseHeader header;
	public int transactionId;
	public ToastResponseRankUserInfo userInfo;
}

// Rank get total count
[System.Serializable]
public class ToastResponseTotalCountInfo
{
	public int resultCode;
	public int totalCount;
}

[System.Serializable]
public class ToastResponseGetTotalCount
{
	public ToastResponseHeader header;
	public int transactionId;
	public ToastResponseTotalCountInfo resultInfo;
}

// Rank get rank range
[System.Serializable]
public class ToastResponseUserInfosByRange
{
	public int resultCode;
	public int factor;
	/// <summary>
	/// Entries use the same single-user layout as a one-user rank reply.
	/// </summary>
	public List<ToastResponseRankUserInfo> userInfos;
}

[System.Serializable]
public class ToastResponseRankRange
{
	public ToastResponseHeader header;
	public int transactionId;
	public ToastResponseUserInfosByRange userInfosByRange;
}
