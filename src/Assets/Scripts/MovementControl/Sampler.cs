/*
 * Produces one float from a set of shared variables, either by a formula held in Elements or, when
 * Elements is empty, by an aggregate. The formula is a flat list of variable names and
 * single-character operators, evaluated strictly left to right with no precedence. BuildExpression
 * turns that list into a SamplerExpression whose fragments hold the matched variables, while
 * GetSingleValue looks each name up again on every call. AllPropertiesPresent lets a caller check
 * beforehand that every variable name can be matched.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Sampler {
	
	public enum AggregatorType {Max,Min,Avg,Total}
	
	public string Name="Sample";
	public AggregatorType Aggregator;
	public List <CalcElement> Elements;
	public class CalcElement {
		public enum Action {operation,variable}
		public Action Act;
		public string Content;
		public CalcElement(Action A,string C) {
			Act=A;
			Content=C;
		}
	}
	public bool intcomparison {
		get {
			if(Elements.Count>0) return true;
			return false;
		}
	}
	
	/// <summary>
	/// Each element gives one fragment at the same index. A variable name matching nothing in Props
	/// leaves Var null; an operator is chosen by its first character, and one matching no case
	/// keeps the default Class.
	/// </summary>
	public SamplerExpression BuildExpression(ref List<SharedVariable> Props) {
		SamplerExpression SE=new SamplerExpression();
		SE.Fragments=new SamplerExpression.Fragment[Elements.Count];
		int i=-1;
		foreach(CalcElement Cal in Elements) {
			SamplerExpression.Fragment Frag=new SamplerExpression.Fragment();
			i++;
			if(Cal.Act==CalcElement.Action.variable) {
				Frag.Class=SamplerExpression.Fragment.FragType.variable;
				foreach(SharedVariable SV in Props) {
					if(SV.Name==Cal.Content) {
						Frag.Var=SV;
						break;
					}
				}
				SE.Fragments[i]=Frag;
				continue;
			}
			if(Cal.Act==CalcElement.Action.operation) {
				
				switch(Cal.Content[0]) {
				case '+':
					Frag.Class=SamplerExpression.Fragment.FragType.plus;
					break;
				case '-':
					Frag.Class=SamplerExpression.Fragment.FragType.minus;
					break;
				case '/':
					Frag.Class=SamplerExpression.Fragment.FragType.div;
					break;
				case 'x':
				case '*':
					Frag.Class=SamplerExpression.Fragment.FragType.times;
					break;
				}
				SE.Fragments[i]=Frag;	
			}
		}		
		return SE;
	}
	
	
	/// <summary>
	/// Only variable elements must be found; operator elements are compared with the names too but
	/// are ignored in the final check. No elements counts as present.
	/// </summary>
	public bool AllPropertiesPresent(ref DisplayComplexData DCD) {
		if(Elements==null || Elements.Count==0) return true;
		bool [] Found=new bool[Elements.Count];
		foreach(string S in DCD.PropertiesAvailable) {
			for (int i=0;i<Elements.Count;i++) {
				if(Elements[i].Content==S) Found[i]=true;
			}			
		}
		for (int i=0;i<Elements.Count;i++) {
			if(Elements[i].Act==CalcElement.Action.variable && !Found[i]) return false;
		}
		return true;
	}
	
	public bool AllPropertiesPresent(ref SharedVariable[] Lst) {
		if(Elements==null || Elements.Count==0) return true;
		bool [] Found=new bool[Elements.Count];
		foreach(SharedVariable S in Lst) {
			for (int i=0;i<Elements.Count;i++) {
				if(Elements[i].Content==S.Name) Found[i]=true;
			}			
		}
		for (int i=0;i<Elements.Count;i++) {
			if(Elements[i].Act==CalcElement.Action.variable && !Found[i]) return false;
		}
		return true;
	}
	
	/// <summary>
	/// Scratch values kept on the instance, so every call on this Sampler shares them.
	/// </summary>
	private float Working;
	private float Total;
	int Units;
	
	/// <summary>
	/// A single variable is returned as it is, before any formula or aggregate. Example: the
	/// formula a + b * c with values 2, 3 and 4 gives (2+3)*4 = 20, and an unmatched name counts as
	/// 0.
	/// </summary>
	public float GetSingleValue(SharedVariable[] Props) {
		if(Props.Length==1)return Props[0].AsFloat;
		if(Elements.Count>0) {
			Total=0f;
			Units=0;
			
			CalcElement Op=null;
			foreach(CalcElement C in Elements) {
				if(C.Act==CalcElement.Action.operation) {
					Op=C;
					continue;
				}
				Working=0f;
				foreach(SharedVariable S in Props) {
					if(S.Name==C.Content) {
				 		Working=S.AsFloat;
				 		break;
					}
			    }
			    // do the operation
			    if(Op==null)Total=Working; else // first value becomes the total
			    switch(Op.Content[0]) {
				case '-':
				    Total-=Working;
				    break;
				case '+':
					Total+=Working;
					break;
				case '/':
					Total/=Working;
					break;
				case '*':
				case 'x':
					Total*=Working;
					break;
				}	
			}
			return Total;
		} // End of Expression Calc
		// If there is no formula - it's a standard aggregate type calculation ---------
		if(Aggregator==AggregatorType.Max) {
			Total=float.MinValue;
			foreach(SharedProperty S in Props) {
				Working=S.AsFloat;
				if(Working>Total)Total=Working;
			}
			return Total;
		}
		if(Aggregator==AggregatorType.Min) {
			Total=float.MaxValue;
			foreach(SharedProperty S in Props) {
				Working=S.AsFloat;
				if(Working<Total)Total=Working;
			}
			return Total;
		}
		if(Aggregator==AggregatorType.Avg) {
			Total=0f;
			Units=0;
			foreach(SharedProperty S in Props) {
				Total+=S.AsFloat;
				Units++;
			}
			return Total/Units;
		}
		if(Aggregator==AggregatorType.Total) {
			Total=0f;
			Units=0;
			foreach(SharedProperty S in Props) {
				Total+=S.AsFloat;
				Units++;
			}
			return Total;
		}
		return 0f;
	}
}
