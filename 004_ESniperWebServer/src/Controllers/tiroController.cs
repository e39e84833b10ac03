/*
 * Serves the web pages and JSON endpoints for shooting stations ("puestos"). The admin side lists,
 * adds, deletes and configures stations. The shooter side shows a station's shot parameters and
 * relays chat and console messages through static methods on MvcApplication. Each station gets a
 * folder under "Consola", where its database files are uploaded and downloaded. Every action opens
 * its own connection from MvcApplication.Conexion. A station is launched by saving its language,
 * clearing its pending messages and then sending a "launch" console command.
 */
using E_SniperWebServer.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

namespace E_SniperWebServer.Controllers
{
    /// <summary>
    /// Authorize has no roles, so any signed-in user reaches every action here; only chgpwd checks
    /// for the admin flag itself.
    /// </summary>
    [Authorize()]
    public class tiroController : Controller
    {
        /// <summary>
        /// The station number comes as a string and goes through Int32.Parse, so a non-numeric
        /// value throws a FormatException before any messages are read.
        /// </summary>
        public JsonResult getmessages(string puesto)
        {
            List<MensajeModel> msgs = MvcApplication.GetMessage(Int32.Parse(puesto));

            // AllowGet is required because MVC refuses to return JSON to a GET request by default.
            return Json(msgs.ToArray(), JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public EmptyResult sendmessage(string puesto, MensajeModel msg)
        {
            // Unlike getmessages, the station is passed on as the raw string, and the command and
            // text come from the posted model.
            MvcApplication.SendMessage(msg.comando, msg.mensaje, puesto);

            return new EmptyResult();
        }

        [HttpPost]
        public EmptyResult sendsrvmessage(string puesto, MensajeModel msg)
        {
            MvcApplication.SendConsoleMessage(msg.comando, msg.mensaje, puesto);

            return new EmptyResult();
        }

        [HttpPost]
        public EmptyResult chgpwd(string password)
        {
            // Only the admin, signed in under the admin password, may change it.
            PuestoModel usuario = MvcApplication.GetPuesto(User.Identity.Name);
            if (usuario == null || !usuario.admin)
            {
                throw new HttpException(403, "Forbidden");
            }
            MvcApplication.ChgPwdAdmin(password);
            // The sign-in follows the new password, so the admin can change it again.
            FormsAuthentication.SetAuthCookie(password, false);
            return new EmptyResult();
        }

        /// <summary>
        /// The selection is the list position of the station whose number matches the text in
        /// puesto; with no match it stays 0, and with duplicates the last match wins. Example:
        /// language "en", admin station "1" and station 3 give link "/en/tiro/selpuesto/1/3".
        /// </summary>
        private void InicializaPuestos(ListaPuestosModel puestos, string language, string puesto, string puestoadmin)
        {
            puestos.seleccion = 0;
            Int32 i = 0;
            foreach (PuestoModel p in puestos.puestos)
            {
                if (p.puesto.ToString() == puesto)
                {
                    puestos.seleccion = i;
                }
                p.link = "/" + language + "/tiro/selpuesto/" + puestoadmin + "/" + p.puesto.ToString();
                p.delete = "/" + language + "/tiro/deletepuesto/" + puestoadmin + "/" + p.puesto.ToString();
                i++;
            }
        }

        /// <summary>
        /// Any language other than exactly "es", null included, gets the English labels; TxtTirador
        /// follows the same rule.
        /// </summary>
        private void TxtAdmin(string language)
        {
            if (language == "es")
            {
                ViewBag.NewPwd = "Nueva contraseña";
                ViewBag.RepPwd = "Repetir contraseña";
                ViewBag.ChgPwd = "Cambiar contraseña";
                ViewBag.InstAddOn = "Instalar Add-On";
                ViewBag.NwStand = "Nuevo puesto";
                ViewBag.Save = "Guardar";
                ViewBag.Ajuste = "Ajuste cámara";
                ViewBag.Nombre = "Nombre";
                ViewBag.Camara = "Cámara";
            }
            else
            {
                ViewBag.NewPwd = "New password";
                ViewBag.RepPwd = "Repeat password";
                ViewBag.ChgPwd = "Change Password";
                ViewBag.InstAddOn = "Install Add-On";
                ViewBag.NwStand = "New Stand";
                ViewBag.Save = "Save";
                ViewBag.Ajuste = "Camera Setup";
                ViewBag.Nombre = "Name";
                ViewBag.Camara = "Camera";
            }
        }

        private void TxtTirador(string language)
        {
            if (language == "es")
            {
                ViewBag.Disparos = "Nº disparos:";
                ViewBag.Fallo = "Dist. fallo (mm):";
                ViewBag.CalAdj = "Ajuste calibre:";
                ViewBag.Calibre = "Calibre (mm):";
                ViewBag.Ciclo = "Ciclo";
                ViewBag.CTC = "Ajuste CTC:";
                ViewBag.Frame = "Encuadre";
                ViewBag.EndFrame = "Fin encuadre";
                ViewBag.Shot = "Disparar";
                ViewBag.Stop = "Parar";
                ViewBag.End = "Terminar";
                ViewBag.Target = "Modelo de diana";
                ViewBag.Download = "Descargar BD";
            }
            else
            {
                ViewBag.Disparos = "Nº Shots:";
                ViewBag.Fallo = "Fail Dist. (mm):";
                ViewBag.CalAdj = "Caliber Adjustment:";
                ViewBag.Calibre = "Caliber (mm):";
                ViewBag.Ciclo = "Cycle";
                ViewBag.CTC = "CTC Adjustment:";
                ViewBag.Frame = "Frame";
                ViewBag.EndFrame = "End Frame";
                ViewBag.Shot = "Shot";
                ViewBag.Stop = "Stop";
                ViewBag.End = "End Target";
                ViewBag.Target = "Target Model";
                ViewBag.Download = "Download DB";
            }
        }

        /// <summary>
        /// In the admin routes, puesto is the admin's own station and is embedded in every link,
        /// while param only chooses which row is highlighted.
        /// </summary>
        public ActionResult admin(String language, String puesto, String param)
        {
            ViewBag.Language = language;
            ViewBag.Puesto = puesto;
            TxtAdmin(language);
            ListaPuestosModel puestos = new ListaPuestosModel(MvcApplication.Conexion);
            InicializaPuestos(puestos, language, param, puesto);
            return View(puestos);
        }

        public ActionResult tirador(String language, String puesto)
        {
            ViewBag.Upload = "upload";
            ViewBag.Language = language;
            ViewBag.Puesto = puesto;
            TxtTirador(language);
            System.Data.Common.DbConnection connection = MvcApplication.Conexion;
            // The connection is opened explicitly only around parametros.Update and is closed in
            // finally, even if the update throws.
            PuestoModel puestoDb = new PuestoModel(Int32.Parse(puesto), connection);
            puestoDb.parametros.idioma = language;
            connection.Open();
            try
            {
                puestoDb.parametros.Update(connection);
            }
            finally
            {
                connection.Close();
            }
            // Pending messages are cleared on every visit to the page.
            MvcApplication.LimpiaMensajesPuesto(puesto);
            ListaParametrosTiroModel parameters = new ListaParametrosTiroModel(puestoDb);

            return View(parameters);
        }

        public ActionResult selpuesto(String language, String puesto, String param)
        {
            ViewBag.Language = language;
            ViewBag.Puesto = puesto;
            TxtAdmin(language);
            ListaPuestosModel puestos = new ListaPuestosModel(MvcApplication.Conexion);
            InicializaPuestos(puestos, language, param, puesto);

            return View("admin", puestos);
        }

        /// <summary>
        /// The database row is deleted first and the list is rebuilt with "0" as the selection.
        /// Then the station folder is emptied of its top-level files and removed. Directory.Delete
        /// is not recursive, so a subfolder makes it throw after the row is already gone. A missing
        /// folder also throws, from EnumerateFiles.
        /// </summary>
        public ActionResult deletepuesto(String language, String puesto, String param)
        {
            ViewBag.Language = language;
            ViewBag.Puesto = puesto;
            TxtAdmin(language);
            System.Data.Common.DbConnection conn = MvcApplication.Conexion;
            ListaPuestosModel puestos = new ListaPuestosModel(conn);
            puestos.Delete(Int32.Parse(param), conn);
            InicializaPuestos(puestos, language, "0", puesto);
            String carpeta = Path.Combine(Path.Combine(Server.MapPath("/"), "Consola"), param);
            foreach (String file in Directory.EnumerateFiles(carpeta, "*.*", SearchOption.TopDirectoryOnly))
            {
                System.IO.File.Delete(file);
            }
            Directory.Delete(carpeta);
            return View("admin", puestos);
        }

        /// <summary>
        /// Here param is the new station's name, and the station number used for the folder comes
        /// from the PuestoModel constructor.
        /// </summary>
        public ActionResult addpuesto(String language, String puesto, String param)
        {
            ViewBag.Language = language;
            ViewBag.Puesto = puesto;
            TxtAdmin(language);
            System.Data.Common.DbConnection conn = MvcApplication.Conexion;
            PuestoModel p = new PuestoModel(param, conn);
            String carpeta = Path.Combine(Path.Combine(Server.MapPath("/"), "Consola"), p.puesto.ToString());
            // CreateDirectory does nothing if the folder already exists, so re-adding a station
            // keeps any files in it.
            Directory.CreateDirectory(carpeta);
            // The parameters receive the folder path before p.Update, so they are stored along
            // with the station.
            p.parametros = new ParametrosPuesto(p.puesto, carpeta, conn);
            p.Update(conn);
            ListaPuestosModel puestos = new ListaPuestosModel(conn);
            InicializaPuestos(puestos, language, p.puesto.ToString(), puesto);

            return View("admin", puestos);
        }

        [HttpPost]
        public EmptyResult updatepuesto(String language, String puesto, PuestoUpdateModel datos)
        {
            System.Data.Common.DbConnection conn = MvcApplication.Conexion;
            PuestoModel p = new PuestoModel(Int32.Parse(puesto), conn);
            p.nombre = datos.nombre;
            // A station without a camera gets a new one; an existing camera is updated only when
            // its model id or name differs from the posted values.
            if (p.parametros.camara == null)
            {
                p.parametros.camara = new CamaraPuesto(datos.modcamara, datos.nomcamara, conn);
            }
            else
            {
                if ((p.parametros.camara.idmodelo != datos.modcamara)||
                        (p.parametros.camara.nombre != datos.nomcamara))
                {
                    p.parametros.camara.Update(datos.modcamara, datos.nomcamara, conn);
                }
            }
            // Camera parameters are applied only after the camera is known to exist, and a null
            // list skips this step; p.Update runs last either way.
            if (datos.parametros != null)
            {
                foreach (ParametroUpdateModel par in datos.parametros)
                {
                    p.parametros.camara.UpdateParam(par.id, par.valor, conn);
                }
            }
            p.Update(conn);
            return new EmptyResult();
        }

        /// <summary>
        /// The order is fixed: the language is saved, the station's messages are cleared, and only
        /// then is "launch" sent, with the station number as both the text and the target.
        /// </summary>
        private void LanzaPuesto(String language, String puesto)
        {
            System.Data.Common.DbConnection conn = MvcApplication.Conexion;
            PuestoModel puestoDb = new PuestoModel(Int32.Parse(puesto), conn);
            puestoDb.parametros.idioma = language;
            puestoDb.Update(conn);
            MvcApplication.LimpiaMensajesPuesto(puesto);
            MvcApplication.SendConsoleMessage("launch", puesto, puesto);
        }

        /// <summary>
        /// In this route param is the station being adjusted and puesto is the admin's own station,
        /// which the view gets as PuestoAdmin.
        /// </summary>
        public ActionResult ajuste(String language, String puesto, String param)
        {
            ViewBag.language = language;
            ViewBag.Puesto = param;
            ViewBag.PuestoAdmin = puesto;
            if (language == "es")
            {
                ViewBag.Volver = "Volver";
                ViewBag.Frame = "Encuadre";
                ViewBag.EndFrame = "Fin encuadre";
                ViewBag.Adjust = "Ajuste";
            }
            else
            {
                ViewBag.Volver = "Exit";
                ViewBag.Frame = "Frame";
                ViewBag.EndFrame = "End Frame";
                ViewBag.Adjust = "Adjustment";
            }
            LanzaPuesto(language, param);

            return View();
        }

        /// <summary>
        /// The base path always ends in exactly one separator, so "Consola\1" cannot match
        /// "Consola\10". Example: base C:\site\Consola\ with name "..\web.config" resolves to
        /// C:\site\web.config; that does not start with the base, so the request gets 400. The
        /// comparison ignores case, as Windows paths do.
        /// </summary>
        private static String RutaEnCarpeta(String carpeta, String nombre)
        {
            String baseDir = Path.GetFullPath(carpeta).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            String ruta = Path.GetFullPath(Path.Combine(baseDir, nombre));
            if (!ruta.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new HttpException(400, "Bad Request");
            }
            return ruta;
        }

        /// <summary>
        /// A station value such as "..\x" resolves outside Consola and is rejected with 400 by
        /// RutaEnCarpeta.
        /// </summary>
        private String CarpetaPuesto(String puesto)
        {
            return RutaEnCarpeta(Path.Combine(Server.MapPath("/"), "Consola"), puesto);
        }

        [HttpPost]
        public ActionResult UploadDB(String language, String puesto, HttpPostedFileBase file1, HttpPostedFileBase file2)
        {
            // There are at most three attempts, one second apart. A retry saves file1 again even
            // if only file2 failed. The HttpException from a rejected path is not an IOException,
            // so it is never retried.
            for (Int32 i = 0; i < 3; i++)
            {
                try
                {
                    String carpeta = CarpetaPuesto(puesto);
                    // Path.GetFileName drops any folder part of the client's file name before the
                    // path check.
                    file1.SaveAs(RutaEnCarpeta(carpeta, Path.GetFileName(file1.FileName)));
                    file2.SaveAs(RutaEnCarpeta(carpeta, Path.GetFileName(file2.FileName)));
                    break;
                }
                // A file in use is tried again; a missing file, a rejected path or a third failure
                // stops the upload before the station is launched.
                catch (IOException) when (i < 2)
                {
                    Thread.Sleep(1000);
                }
            }

            // LanzaPuestoSDB is called directly, not through a redirect, so the response is the
            // rendered tirador view.
            return LanzaPuestoSDB(language, puesto);
        }

        /// <summary>
        /// The "noupload" flag tells the tirador view that the database step is done, where tirador
        /// sets "upload".
        /// </summary>
        public ActionResult LanzaPuestoSDB(String language, String puesto)
        {
            ViewBag.Language = language;
            ViewBag.Puesto = puesto;
            ViewBag.Upload = "noupload";
            TxtTirador(language);
            LanzaPuesto(language, puesto);
            System.Data.Common.DbConnection connection = MvcApplication.Conexion;
            // The station is loaded again after LanzaPuesto has saved it, so the view's parameters
            // come from the stored state.
            PuestoModel puestoDb = new PuestoModel(Int32.Parse(puesto), connection);
            puestoDb.parametros.idioma = language;
            connection.Open();
            try
            {
                puestoDb.parametros.Update(connection);
            }
            finally
            {
                connection.Close();
            }
            ListaParametrosTiroModel parameters = new ListaParametrosTiroModel(puestoDb);

            return View("tirador", parameters);
        }

        public FileResult DownloadDB(String puesto)
        {
            // Only this fixed file name inside the validated station folder can be served. A
            // missing file fails when the result is written, not here.
            String path = Path.Combine(CarpetaPuesto(puesto), "DbESniperPort.mdf");
            return File(path, "application/octet-stream", "DbESniperPort.mdf");
            
        }

        public FileResult DownloadLog(String puesto)
        {
            String path = Path.Combine(CarpetaPuesto(puesto), "DbESniperPort_log.ldf");
            return File(path, "application/octet-stream", "DbESniperPort_log.ldf");
            
        }

        /// <summary>
        /// The "addon" command goes to the admin's own station (puesto); param only sets the
        /// highlighted row.
        /// </summary>
        public ActionResult InstalarAddOn(String language, String puesto, String param)
        {
            ViewBag.Language = language;
            ViewBag.Puesto = puesto;
            TxtAdmin(language);
            MvcApplication.SendConsoleMessage("addon", puesto, puesto);
            System.Data.Common.DbConnection conn = MvcApplication.Conexion;
            ListaPuestosModel puestos = new ListaPuestosModel(conn);
            InicializaPuestos(puestos, language, param, puesto);
            return View("admin", puestos);
        }
    }
}
