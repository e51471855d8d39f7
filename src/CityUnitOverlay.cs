using Mineria.Data;
using UnityEngine;

/// <summary>
/// The city's unit layer over the scene: the city and the UI root its units are shown under.
/// </summary>
public sealed class CityUnitOverlay : DisposableObject
{
	private CityBase mCity;
	private GameObject mRoot;

	public CityUnitOverlay(CityBase city, GameObject root)
	{
		mCity = city;
		mRoot = root;
	}

	protected override void _DisposeInternal()
	{
		mCity = null;
		mRoot = null;
		base._DisposeInternal();
	}
}
