// The host's part: builds the scene as Unity would load it, with the values the inspector sets,
// and turns a typed tap into its handler, only on what is on screen.
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Escena
{
	public readonly MenuController Menu;
	public readonly DataController Data;
	public readonly AppController App;

	/// <summary>
	/// Engine.NewScene runs first because every GameObject created below registers itself in the
	/// engine's lists; called later, it would drop this scene's objects along with those of any
	/// earlier scene.
	/// </summary>
	public Escena (string url, string carpeta)
	{
		Engine.NewScene ();
		Directory.CreateDirectory (carpeta);
		Application.persistentDataPath = carpeta;

		Menu = new GameObject ("MenuController").AddComponent<MenuController> ();
		Menu.WindowSplash = new GameObject ("Splash");
		Menu.WindowMenu = new GameObject ("Menu");
		Menu.WindowJuego = new GameObject ("Juego");
		Menu.WindowPremios = new GameObject ("Premios");

		Data = new GameObject ("DataController").AddComponent<DataController> ();
		Data.PathData = url;
		Data.fileName = "datos.json";
		Data.Configuracion = new GameObject ("Configuracion");
		Data.NroSucursal = Hijo<InputField> (Data.Configuracion, "NroSucursal");
		Data.TxtSucursal = Hijo<Text> (Data.Configuracion, "TxtSucursal");
		// The date text gets no field: it is reached later by its name, now, under Configuracion.
		Hijo<Text> (Data.Configuracion, "now");
		Data.Data = new DataClass { Sucursales = new SucursalClass[0] };

		App = new GameObject ("AppController").AddComponent<AppController> ();
		App.JuegoTiempo = 30;
		App.JuegoVelocidad = new float[] { 1.5f, 1, 0.7f };
		App.RespuestaSI = new GameObject ("RespuestaSI");
		App.RespuestaNO = new GameObject ("RespuestaNO");
		App.txtTiempo = Hijo<Text> (Menu.WindowJuego, "txtTiempo");
		App.txtResultado = Hijo<Text> (Menu.WindowJuego, "txtResultado");
		App.txtResultadoFinal = Hijo<Text> (Menu.WindowPremios, "txtResultadoFinal");
		App.inpCodigoVendedor = Hijo<InputField> (Menu.WindowPremios, "inpCodigoVendedor");
		// Prize images are named children of the prizes window; the host prints the shown one's
		// name as the prize.
		App.Premios = new[] { "Golosinas", "Mochila217", "Mochila219", "MotoE", "MotoXplay" }
			.Select (n => Hijo<RawImage> (Menu.WindowPremios, n).gameObject).ToArray ();
		// Twelve characters, each with a Button whose enabled flag Tocar checks; indices 0 to 8
		// are Correcto and 9 to 11 Incorrecto, so Personaje8 is correct and Personaje9 is not.
		App.Personajes = Enumerable.Range (0, 12).Select (i => {
			GameObject p = Hijo<RawImage> (Menu.WindowJuego, "Personaje" + i).gameObject;
			p.AddComponent<Button> ();
			p.AddComponent<ObjController> ().Tipo = i < 9 ? ObjController.tipoRestultado.Correcto : ObjController.tipoRestultado.Incorrecto;
			return p;
		}).ToArray ();
	}

	static T Hijo<T> (GameObject padre, string nombre) where T : Component, new()
	{
		GameObject hijo = new GameObject (nombre);
		hijo.transform.parent = padre.transform;
		return hijo.AddComponent<T> ();
	}

	/// <summary>
	/// On screen means a local x of exactly 0; any other x, even 0.5, counts as off screen.
	/// </summary>
	public static bool EnPantalla (GameObject o) => o.transform.localPosition.x == 0;

	/// <summary>
	/// The first window on screen in the order splash, menu, game, prizes, or null when none is; if
	/// two sit at x 0, the earlier one wins.
	/// </summary>
	public GameObject Ventana => new[] { Menu.WindowSplash, Menu.WindowMenu, Menu.WindowJuego, Menu.WindowPremios }.FirstOrDefault (EnPantalla);

	// A typed tap or field, as Unity's event system hands it to the handler; false when it is not on screen.
	public bool Tocar (string orden, string valor)
	{
		// Read once before the switch: while the configuration panel is on screen only sucursal
		// and aceptar act, and every other order needs it hidden.
		bool panel = EnPantalla (Data.Configuracion);
		switch (orden) {
		case "sucursal" when panel:
			Data.NroSucursal.text = valor;
			Data.buscarSucursal ();
			return true;
		case "aceptar" when panel:
			Data.aceptarSucursal ();
			return true;
		case "menu" when !panel && (Ventana == Menu.WindowSplash || Ventana == Menu.WindowJuego):
			Menu.showMenu ();
			return true;
		case "jugar" when !panel && Ventana == Menu.WindowMenu:
			Menu.showJuego (int.Parse (valor));
			return true;
		case "tocar" when !panel && Ventana == Menu.WindowJuego:
			GameObject p = App.Personajes [int.Parse (valor)];
			// A hidden image or a disabled button refuses the tap with false, the same answer as
			// an order that does not apply.
			if (!p.GetComponent<RawImage> ().enabled || !p.GetComponent<Button> ().enabled)
				return false;
			p.GetComponent<ObjController> ().objetoTocado ();
			return true;
		case "codigo" when !panel && Ventana == Menu.WindowPremios && App.inpCodigoVendedor.gameObject.activeSelf:
			App.inpCodigoVendedor.text = valor;
			App.validateCodigoVendedor ();
			return true;
		}
		return false;
	}
}
