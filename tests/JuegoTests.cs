// Each test builds the scene with Escena in a new data folder and runs the stand-in's frames;
// the store server is an HttpListener on 127.0.0.1. One class, so the tests run one at a time.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class JuegoTests : IDisposable
{
	readonly string carpeta = Directory.CreateTempSubdirectory ().FullName;
	readonly HttpListener servidor = new HttpListener ();
	readonly string url;
	volatile int pedidos;
	Func<string> respuesta = () => Datos ();

	public JuegoTests ()
	{
		TcpListener libre = new TcpListener (IPAddress.Loopback, 0);
		libre.Start ();
		url = $"http://127.0.0.1:{((IPEndPoint)libre.LocalEndpoint).Port}/";
		libre.Stop ();
		servidor.Prefixes.Add (url);
		servidor.Start ();
		new Thread (() => {
			try {
				while (true) {
					HttpListenerContext c = servidor.GetContext ();
					string cuerpo = respuesta ();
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

	static void Correr (float segundos, float paso = 0.1f)
	{
		for (float t = 0; t < segundos; t += paso)
			Engine.Frame (paso);
	}

	// Frames in real time, while the download runs, until the condition holds (5 s at most).
	static void Hasta (Func<bool> condicion)
	{
		for (int n = 0; n < 500 && !condicion (); n++) {
			Thread.Sleep (10);
			Engine.Frame (0.01f);
		}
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
}
