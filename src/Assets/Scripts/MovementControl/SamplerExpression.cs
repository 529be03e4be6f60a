/*
 * Evaluates compiled fragments left to right with no operator precedence: an operator fragment
 * only sets the pending operator, and each variable or constant is folded into the running total
 * by it. The pending operator starts as variable, meaning replace, so the first value seeds the
 * total; [3, minus, 1, div, 2] gives (3-1)/2 = 1.
 */
using UnityEngine;

public class SamplerExpression {
	
	public class Fragment {
		
		public enum FragType {variable,constant,plus,minus,times,div}
		
		public FragType Class;
		public SharedVariable Var;
		public float Value;
	}
	
	public Fragment [] Fragments;
	
	private static Fragment CurrentFrag;
	
	public float GetValue() {
		
		Fragment.FragType LastOp=Fragment.FragType.variable;
		float Total=0f;
		float Working;
		
		for (int i=0;i<Fragments.Length;i++) {
			CurrentFrag=Fragments[i];
			Working=0f;
			switch(CurrentFrag.Class) {
			case Fragment.FragType.variable:
				Working=CurrentFrag.Var.AsFloat;
				break;
			case Fragment.FragType.constant:
				Working=CurrentFrag.Value;
				break;
			default:
				LastOp=CurrentFrag.Class;
				continue;
			}
			switch(LastOp) {
			case Fragment.FragType.variable:
				Total=Working;
				break;
			case Fragment.FragType.plus:
				Total+=Working;
				break;
			case Fragment.FragType.minus:
				Total-=Working;
				break;
			case Fragment.FragType.times:
				Total*=Working;
				break;
			case Fragment.FragType.div:
				Total/=Working;
				break;
			}
		}
	return Total;
	}
}
