/*
 * A time source for the player's current research. ReadValue gives its remaining seconds, and
 * Complete speeds it up through the building given at construction.
 */
using UnityEngine;
using System;
using Mineria;
using Mineria.Data;
using Mineria.Network;
using SH;
using SH.GUI;
using SH.Model;

public sealed class ResearchTimeQuery : ElapsedTimeSource
{
	private Building building;
	
	public ResearchTimeQuery(Building a) : base()
	{
		this.building = a;
	}
	
	public override long ReadValue(DateTime now)
	{
		long timeRemains;
		timeRemains = 0;
		BuildingSlot currentTech;
		currentTech = Player.Current.TechnologyInResearch;
		// With nothing in research the remaining time stays 0.
		if ((currentTech != null))
		{
			timeRemains = currentTech.GetRemainingSeconds(now);
		}
		return timeRemains;
	}
	
	public override void Complete(DateTime now)
	{
		BuildingSlot currentTech;
		currentTech = Player.Current.TechnologyInResearch;
		// Research is looked up at each call, so this acts on whatever is in progress at that
		// moment; with none, Complete does nothing.
		if ((currentTech != null))
		{
			this.building.SpeedUpTechnology(Player.Current, currentTech.BuildingId, now);
		}
	}
}
