/*
 * Switches between four windows by moving all of them to x=5000 and bringing one back to the
 * origin. Changing screens also drives the game: the menu stops it and the game window starts it.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;


public class MenuController : MonoBehaviour
{

	public GameObject WindowSplash;
	public GameObject WindowMenu;
	public GameObject WindowJuego;
	public GameObject WindowPremios;

	AppController app;

	void Start ()
	{
		app = GameObject.Find ("AppController").GetComponent<AppController> ();

		hiddenAll ();
		showSplash ();
	}

	private void hiddenAll ()
	{
		WindowSplash.transform.localPosition = new Vector3 (5000, 0, 0);
		WindowMenu.transform.localPosition = new Vector3 (5000, 0, 0);
		WindowJuego.transform.localPosition = new Vector3 (5000, 0, 0);
		WindowPremios.transform.localPosition = new Vector3 (5000, 0, 0);
	}

	public void showSplash ()
	{
		hiddenAll ();

		WindowSplash.transform.localPosition = new Vector3 (0, 0, 0);
	}

	public void showMenu ()
	{
		hiddenAll ();

		WindowMenu.transform.localPosition = new Vector3 (0, 0, 0);

		app.DetenerJuego ();

	}

	public void showJuego (int nivel)
	{
		hiddenAll ();

		// The level is set before IniciarJuego because AppController.Update indexes speeds by
		// level.
		app.EstablecerNivel (nivel);
		app.IniciarJuego ();
		WindowJuego.transform.localPosition = new Vector3 (0, 0, 0);
	}

	public void showPremios ()
	{
		hiddenAll ();

		WindowPremios.transform.localPosition = new Vector3 (0, 0, 0);
	}
}
