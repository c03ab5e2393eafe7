/*
 * Keeps a last-in, first-out history of Move values; popping an empty history returns a Move built
 * from (-1, 0) rather than throwing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameStatus{
	Stack<Move> moves;

	public GameStatus (){
		this.moves = new Stack<Move>();
	}

	public int MoveCount{
		get{
			return this.moves.Count;
		}
	}

	public void PushMove(Move move){
		this.moves.Push(move);
	}

	public Move PopMove(){
		if(this.moves.Count > 0){
			return this.moves.Pop();
		}
		return new Move(-1, 0);
	}

	public void Clear(){
		this.moves.Clear();
	}
}
