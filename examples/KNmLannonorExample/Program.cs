// Does the COM caller's part: KNmLannonorExample <host:port> <service> <user> <sql>
using KNmLannonorBD;
using System;
using System.Linq;

class Program
{
    static void Main(string[] args)
    {
        KNmLannonor lannonor = new KNmLannonor();
        // The calls go through the IKNmLannonor interface, the way a COM caller sees the object.
        IKNmLannonor com = lannonor;
        com.Set_Appserver(args[0], args[1]);

        object dataOUT;
        string error;
        // A return of 1 means the login was refused, for example an empty user with "Usuario
        // requerido". The program then stops.
        int retorno = com.ProgramLogin(new object[] { args[2] }, out dataOUT, out error);
        Console.WriteLine("ProgramLogin: " + retorno + " " + error + " " + Texto(dataOUT));
        if (retorno == 1) return;

        Console.WriteLine("BuscarFechaServidor: " + com.BuscarFechaServidor());

        retorno = com.EjecutarSQL(new object[] { args[3] }, out dataOUT, out error);
        Console.WriteLine("EjecutarSQL: " + retorno + " " + error);
        // Each element of dataOUT is one result row, itself an object array.
        foreach (object fila in (object[])dataOUT) Console.WriteLine("  " + Texto(fila));
        lannonor.Dispose();
    }

    static string Texto(object valor)
    {
        object[] arreglo = valor as object[];
        // Nested arrays print recursively in braces, so a row {1, "uno"} prints as "{ 1, uno }". A
        // null value prints as an empty string.
        return arreglo == null ? Convert.ToString(valor) : "{ " + string.Join(", ", arreglo.Select(Texto)) + " }";
    }
}
