// Each test builds the scene with Escena in a new data folder and runs the stand-in's frames;
// the store server is an HttpListener on 127.0.0.1. One class, so the tests run one at a time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static ObjController.tipoRestultado;

/// <summary>
/// xUnit makes a new instance per test, so each test has its own temporary folder and its own
/// listener, both removed in Dispose.
/// </summary>
public class JuegoTests : IDisposable
{
	readonly string carpeta = Directory.CreateTempSubdirectory ().FullName;
	readonly HttpListener servidor = new HttpListener ();
	readonly string url;
	volatile int pedidos;
	/// <summary>
	/// The body sent for each request; tests swap it before Iniciar, and null leaves the request
	/// unanswered.
	/// </summary>
	Func<string> respuesta = () => Datos ();

	public JuegoTests ()
	{
		// Binding port 0 lets the system pick a free port, which is read here and released for the
		// HttpListener to take.
		TcpListener libre = new TcpListener (IPAddress.Loopback, 0);
		libre.Start ();
		url = $"http://127.0.0.1:{((IPEndPoint)libre.LocalEndpoint).Port}/";
		libre.Stop ();
		servidor.Prefixes.Add (url);
		servidor.Start ();
		new Thread (() => {
			try {
				while (true) {
					// GetContext throws once Dispose closes the listener, and the empty catch then
					// ends the thread.
					HttpListenerContext c = servidor.GetContext ();
					string cuerpo = respuesta ();
					// Counted after respuesta runs, so respuesta sees the number of requests
					// before this one: 0 on the first.
					pedidos++;
					if (cuerpo == null)
						continue;
					c.Response.StatusCode = cuerpo.Contains ("404") ? 404 : 200;
					c.Response.OutputStream.Write (Encoding.UTF8.GetBytes (cuerpo));
					c.Response.Close ();
				}
			} catch (Exception) {
			}
		}) { IsBackground = true }.Start ();
	}

	public void Dispose ()
	{
		servidor.Close ();
		Directory.Delete (carpeta, true);
	}

	/// <summary>
	/// Store 7 has one day, today, with the given prizes; otra follows, by default store 9 with no
	/// days. Under $$ single braces are literal JSON, so Datos("", "null") ends in },null]}.
	/// </summary>
	static string Datos (string premios = "", string otra = """{"Nro":9,"Nombre":"Nueve","Dias":[]}""") =>
		$$"""{"Sucursales":[{"Nro":7,"Nombre":"Siete","Dias":[{"Dia":{{DateTime.Now.Day}},"Premios":[{{premios}}]}]},{{otra}}]}""";

	string Archivo => Path.Combine (carpeta, "datos.json");

	void Guardar (string json) => File.WriteAllText (Archivo, json);

	Escena Iniciar ()
	{
		Escena e = new Escena (url + "datos.json", carpeta);
		Engine.Frame (0.01f);
		return e;
	}

	// The store 7 accepted before, with these prizes for today.
	Escena Aceptada (string premios = "")
	{
		// The second store is null, as the accept test expects the file to be once store 7 is
		// accepted.
		Guardar (Datos (premios, "null"));
		return Iniciar ();
	}

	static void Correr (float segundos, float paso = 0.1f)
	{
		// Only these steps move engine time, not the clock: Correr(2) runs about 20 frames of 0.1
		// s.
		for (float t = 0; t < segundos; t += paso)
			Engine.Frame (paso);
	}

	// Frames in real time, while the download runs, until the condition holds (5 s at most).
	static void Hasta (Func<bool> condicion)
	{
		// The sleep gives the download real time; if the condition never holds the loop just ends
		// and the next assert fails.
		for (int n = 0; n < 500 && !condicion (); n++) {
			Thread.Sleep (10);
			Engine.Frame (0.01f);
		}
	}

	// The local hour the game reads, through TZ: Etc/GMT-N is N hours ahead of UTC.
	static void Hora (int hora)
	{
		// Hours ahead of UTC, folded into -9..14: at 22 UTC, hora 15 gives 17, folded to -7, so
		// Etc/GMT+7; at 10 UTC, hora 20 gives 10, so Etc/GMT-10.
		int n = (hora - DateTime.UtcNow.Hour + 24) % 24;
		n = n > 14 ? n - 24 : n;
		Environment.SetEnvironmentVariable ("TZ", "Etc/GMT" + (n > 0 ? "-" : "+") + Math.Abs (n));
		TimeZoneInfo.ClearCachedData ();
	}

	// Runs frames until a character of that type can be tapped, taps it through Escena; its index.
	static int TocarUno (Escena e, ObjController.tipoRestultado tipo)
	{
		// The first round tries before any frame, each later one after a 0.05 s frame; after 400
		// rounds, 20 s of engine time, it throws.
		for (int n = 0; n < 400; n++, Engine.Frame (0.05f))
			for (int i = 0; i < e.App.Personajes.Length; i++)
				if (e.App.Personajes [i].GetComponent<ObjController> ().Tipo == tipo && e.Tocar ("tocar", i.ToString ()))
					return i;
		throw new Exception ("No apareció un personaje " + tipo);
	}

	static void Jugar (Escena e, bool puntos)
	{
		e.Tocar ("menu", "");
		e.Tocar ("jugar", "2");
		if (puntos)
			TocarUno (e, Correcto);
		// At most 40 s of engine time, beyond the 30 s game length set in Escena.
		for (int n = 0; n < 400 && e.Ventana != e.Menu.WindowPremios; n++)
			Engine.Frame (0.1f);
	}

	static string Premio (Escena e, bool puntos)
	{
		Jugar (e, puntos);
		// Exactly one prize image must be shown; the 2 s then pass the delay before the code field
		// turns on, and 123456 returns to the splash for the next game.
		string premio = e.App.Premios.Single (p => p.GetComponent<RawImage> ().enabled).name;
		Correr (2);
		e.Tocar ("codigo", "123456");
		return premio;
	}

	[Fact]
	public void InicioMuestraElSplashLaFechaYGuardaLasSucursales ()
	{
		Escena e = Iniciar ();
		Assert.Same (e.Menu.WindowSplash, e.Ventana);
		Assert.StartsWith ("Fecha y Hora: " + DateTime.Now.ToString ("dd/MM/yyyy"), e.Data.Configuracion.transform.Find ("now").GetComponent<Text> ().text);
		Hasta (() => File.ReadAllText (Archivo) != string.Empty);
		Assert.Equal (2, JsonUtility.FromJson<DataClass> (File.ReadAllText (Archivo)).Sucursales.Length);
	}

	[Fact]
	public void ConArchivoGuardadoLoLeeSinDescargar ()
	{
		Guardar (Datos ());
		Escena e = Iniciar ();
		Assert.Equal (2, e.Data.Data.Sucursales.Length);
		Assert.Equal (0, pedidos);
	}

	[Theory]
	[InlineData ("404 Page Not Found")]
	[InlineData (null)]
	public void SinRespuestaValidaLeeElArchivoGuardado (string cuerpo)
	{
		// The file appears only when the request arrives, so the scene must fall back to it after
		// a 404, or after 8 s of frames with no answer.
		respuesta = () => {
			Guardar (Datos ());
			return cuerpo;
		};
		Escena e = Iniciar ();
		Hasta (() => pedidos > 0);
		if (cuerpo == null)
			Correr (8);
		Hasta (() => e.Data.Data.Sucursales.Length > 0);
		Assert.Equal (2, e.Data.Data.Sucursales.Length);
	}

	[Fact]
	public void SinRespuestaNiArchivoVuelveAPedirYGuardaLaRespuesta ()
	{
		respuesta = () => pedidos == 0 ? null : Datos ();
		Escena e = Iniciar ();
		Hasta (() => pedidos > 0);
		Correr (8);
		Hasta (() => File.ReadAllText (Archivo) != string.Empty);
		Assert.Equal (2, e.Data.Data.Sucursales.Length);
		Assert.Equal (2, pedidos);
	}

	[Fact]
	public void BuscarMuestraElNombreSoloDeUnaSucursalConocida ()
	{
		Guardar (Datos ());
		Escena e = Iniciar ();
		e.Tocar ("sucursal", "9");
		Assert.Equal ("Nueve", e.Data.TxtSucursal.text);
		foreach (string nro in new[] { "", "0", "5" }) {
			e.Tocar ("sucursal", nro);
			Assert.Equal (string.Empty, e.Data.TxtSucursal.text);
		}
	}

	[Fact]
	public void AceptarDejaSoloEsaSucursalYLaRecuerdaAlReiniciar ()
	{
		Guardar (Datos ());
		Escena e = Iniciar ();
		// With no number or an unknown one, accepting keeps the panel on screen and leaves the
		// data and the file unchanged.
		foreach (string nro in new[] { "", "5" }) {
			e.Tocar ("sucursal", nro);
			e.Tocar ("aceptar", "");
			Assert.True (Escena.EnPantalla (e.Data.Configuracion));
			Assert.DoesNotContain (null, e.Data.Data.Sucursales);
			Assert.Equal (Datos (), File.ReadAllText (Archivo));
		}
		// Accepting 7 hides the panel and saves the other store as null; a new scene reads that
		// file and starts with 7 active.
		e.Tocar ("sucursal", "7");
		e.Tocar ("aceptar", "");
		Assert.False (Escena.EnPantalla (e.Data.Configuracion));
		Assert.Equal (7, e.App.NroSucursalActiva);
		Assert.Equal (Datos ("", "null"), File.ReadAllText (Archivo));
		e = Iniciar ();
		Assert.False (Escena.EnPantalla (e.Data.Configuracion));
		Assert.Equal (7, e.App.NroSucursalActiva);
	}

	[Fact]
	public void ElMenuIniciaElNivelYDetieneElJuegoBorrandoElPuntaje ()
	{
		Escena e = Aceptada ();
		e.Tocar ("menu", "");
		Assert.Same (e.Menu.WindowMenu, e.Ventana);
		e.Tocar ("jugar", "2");
		Assert.Same (e.Menu.WindowJuego, e.Ventana);
		TocarUno (e, Correcto);
		e.Tocar ("menu", "");
		// Back in the menu the timer stands still, and a new game starts from no score, so one
		// correct tap gives 20.
		string tiempo = e.App.txtTiempo.text;
		Correr (2);
		Assert.Equal (tiempo, e.App.txtTiempo.text);
		e.Tocar ("jugar", "2");
		TocarUno (e, Correcto);
		Assert.Equal ("20", e.App.txtResultado.text);
	}

	[Fact]
	public void TocarSuma20OResta20SinBajarDeCeroConSuMarca ()
	{
		Escena e = Aceptada ();
		e.Tocar ("menu", "");
		e.Tocar ("jugar", "3");
		// Level 3 shows no character in the first 0.3 s and exactly one by 0.6 s, when the timer
		// reads 29.
		Correr (0.3f);
		Assert.DoesNotContain (e.App.Personajes, p => p.GetComponent<RawImage> ().enabled);
		Correr (0.3f);
		Assert.Single (e.App.Personajes, p => p.GetComponent<RawImage> ().enabled);
		Assert.Equal ("29", e.App.txtTiempo.text);
		// A wrong tap with no score leaves the score text empty, not below zero.
		TocarUno (e, Incorrecto);
		Assert.Equal (string.Empty, e.App.txtResultado.text);
		int i = TocarUno (e, Correcto);
		Assert.Equal ("20", e.App.txtResultado.text);
		Assert.Same (e.App.Personajes [i].transform, e.App.RespuestaSI.transform.parent);
		Assert.False (e.Tocar ("tocar", i.ToString ()));
		Correr (0.6f);
		Assert.Null (e.App.RespuestaSI.transform.parent);
		i = TocarUno (e, Incorrecto);
		Assert.Equal ("0", e.App.txtResultado.text);
		Assert.Same (e.App.Personajes [i].transform, e.App.RespuestaNO.transform.parent);
	}

	[Fact]
	public void ElNivel1SoloMuestraLosPrimerosPersonajes ()
	{
		Escena e = Aceptada ();
		e.Tocar ("menu", "");
		e.Tocar ("jugar", "1");
		for (int n = 0; n < 300; n++, Engine.Frame (0.1f))
			Assert.DoesNotContain (e.App.Personajes.Skip (e.App.LimitePersonajesNivel1), p => p.GetComponent<RawImage> ().enabled);
	}

	[Fact]
	public void AlTerminarMuestraElPuntajeUnPremioYLuegoElCodigo ()
	{
		Escena e = Aceptada ();
		Jugar (e, true);
		Assert.Same (e.Menu.WindowPremios, e.Ventana);
		Assert.Equal ("20", e.App.txtResultadoFinal.text);
		Assert.Single (e.App.Premios, p => p.GetComponent<RawImage> ().enabled);
		Assert.False (e.App.inpCodigoVendedor.gameObject.activeSelf);
		Correr (1.6f);
		Assert.True (e.App.inpCodigoVendedor.gameObject.activeSelf);
	}

	[Fact]
	public void FueraDeHorarioNoSaleUnPremioConStock ()
	{
		// At 15:00 local time, with a mochila217 in stock for today, 15 games in a row all give
		// Golosinas.
		Hora (15);
		Escena e = Aceptada ("\"mochila217\"");
		for (int n = 0; n < 15; n++)
			Assert.Equal ("Golosinas", Premio (e, true));
	}

	// Plays until a motoE came besides the 15th draws (90 games at most); each one given takes one out.
	[Fact]
	public void SinPuntosNadaYConMotoESaleAlAzarYEnElSorteo15QuitandoUnaCadaVez ()
	{
		Hora (20);
		Escena e = Aceptada (string.Join (",", Enumerable.Repeat ("\"motoE\"", 90)));
		Assert.Equal ("Golosinas", Premio (e, false));
		List<string> premios = new List<string> ();
		// Goes on while under 15 games are played or the MotoE count is at most games/15: one
		// MotoE at game 15 goes on, a second by game 20 stops it.
		while (premios.Count < 90 && (premios.Count < 15 || premios.Count (p => p == "MotoE") <= premios.Count / 15))
			premios.Add (Premio (e, true));
		Assert.Equal ("MotoE", premios [14]);
		Assert.True (premios.Count (p => p == "MotoE") > premios.Count / 15);
		Assert.Equal (90 - premios.Count (p => p == "MotoE"), File.ReadAllText (Archivo).Split ("motoE").Length - 1);
	}

	[Fact]
	public void SoloElCodigoDelVendedorVuelveAlSplash ()
	{
		Escena e = Aceptada ();
		Jugar (e, false);
		Correr (2);
		e.Tocar ("codigo", "1");
		Assert.Same (e.Menu.WindowPremios, e.Ventana);
		e.Tocar ("codigo", "123456");
		Assert.Same (e.Menu.WindowSplash, e.Ventana);
	}
}
