/*
 * Plain serializable snapshot of player progress: skill counts, tutorial step, lists of string
 * keys for clears, ad popups, daily puzzles and played stages, and challenge move records.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SerializableUserData
{
    // 스킬
    public int undoCount;
    public int hintCount;
    public int retryCount;

    // 튜토리얼
    public int tutorialStep;

    // 클리어 기록
    public List<string> basic_clears;
    public List<string> basic_and_challenge_clears;

    // 도전 퍼즐 이동횟수 기록
    [Serializable]
    public class SerializableChallengeMove
    {
        public string key;
        public int move;
        
        public SerializableChallengeMove(string key, int move)
        {
            this.key = key;
            this.move = move;
        }
    }

    public List<SerializableChallengeMove> challenge_moves;
 
    // 스테이지 종료 시 광고 팝업
    public List<string> show_stage_ads;

    // 오늘의 퍼즐
    public List<string> daily_puzzle_clears;
    public List<string> played_stages;
    public List<string> played_stages_basic;

    public int firstDailyState;
}
