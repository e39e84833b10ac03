/*
 * Runs one shooting lane from host messages. RunMessageLoop polls app for commands that load a
 * target and a shooter card, set shot parameters, collect framing points on a camera preview, and
 * start, cancel or finish a capture session. During a session, OnImageCapturedBmp compares each
 * 640 x 480 camera frame with a reference frame. FindImpact and FillImpact locate and measure the
 * strongest change, the impact rules and valid patterns accept or reject it, and accepted shots
 * are scored by the target, saved and drawn. Every shown image goes through PublishImage, whose
 * DrawOverlay also sends totals and, once finishRequested is set, arms the one-shot timer whose
 * OnTimerElapsed opens or closes the session. Fields are shared by the message loop, the camera
 * callbacks and the timer thread, and processingFrame is used to drop a frame while another is
 * being handled.
 */
using System.Runtime.InteropServices;
using System;
using System.Collections.Generic;
using System.Timers;
using System.Linq;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Threading;
using Touchless.Vision.Camera;
using Touchless.Vision.Contracts;
using E_Sniper.Interfaces;
using E_Sniper.AddOns.Interfaces;
using E_Sniper.Objetos;
using E_Sniper.Utiles;

internal sealed class ShootingController
{
    #region Structs

    /// <summary>
    /// A mark drawn on published images. Bounds is the impact's rectangle, and DrawOverlay uses its
    /// centre. Outline is the shooter colour, or Color.Black for a shot beyond the deviation limit,
    /// which DrawOverlay draws as a red cross instead of a ring.
    /// </summary>
    private struct ImpactMark
    {
        public Rectangle Bounds;

        public Color Outline;

        public ImpactMark(Rectangle bounds, Color outline)
        {
            this.Bounds = bounds;
            this.Outline = outline;
        }
    }

    #endregion

    internal static Type CachedType;

    /// <summary>
    /// Host object that supplies commands, both database connections, the working folder, the lane
    /// number (Puesto) and the outgoing message channel.
    /// </summary>
    private IESniperAppWeb app;

    /// <summary>
    /// Length of the pause after a shot, in tenths of a second as OnImageCapturedBmp compares it.
    /// The value 15 gives about 1.5 s in which frames are not analysed.
    /// </summary>
    private int pauseDelay = 15;

    /// <summary>
    /// T/F strings, one character per entry in rules, that mark an impact as valid. They are filled
    /// from MessageKeys.kn() split on ';' and matched as whole strings, so only strings as long as
    /// the rule list (12 characters) can ever match.
    /// </summary>
    private List<string> validPatterns = new List<string>();

    private List<string> secondaryPatterns = new List<string>();

    /// <summary>
    /// Working bitmap for the frame being handled. In OnImageCapturedBmp it briefly holds the old
    /// reference, whose pixels are overwritten with the difference image. In OnImageAjusteBmp it
    /// holds an unpatched clone of the frame.
    /// </summary>
    private Bitmap bufferImage;

    /// <summary>
    /// Camera bitmap being worked on. In preview mode it keeps a clone of the last frame, which
    /// ConfirmFraming publishes and disposes.
    /// </summary>
    private Bitmap currentImage;

    /// <summary>
    /// Frame that new frames are compared against. When it is null, the next captured frame becomes
    /// the reference, which OnTimerElapsed arranges at the start of a session.
    /// </summary>
    private Bitmap referenceImage;

    /// <summary>
    /// Set to 640 x 480 by the frame handlers before any pixel work. FillImpact, FindImpact and
    /// FindAlignmentImpacts index rows with its Width.
    /// </summary>
    private Size imageSize = default(Size);

    /// <summary>
    /// 640 * 480 = 307200 ints, one per pixel of the new camera frame, copied out of the locked
    /// bitmap. Each is read through masks as 0x00RRGGBB.
    /// </summary>
    private int[] cameraPixels = new int[307200];

    /// <summary>
    /// Same size. It first holds the reference pixels as copied in. FindImpact then overwrites each
    /// with its per-channel absolute difference, which FillImpact reads and which is copied back
    /// into the old reference bitmap.
    /// </summary>
    private int[] diffPixels = new int[307200];

    /// <summary>
    /// Shots still to fire on the current cell. When alternateTargets is set, it counts the rounds
    /// still to complete over all cells instead.
    /// </summary>
    private int shotsRemaining;

    private uint lastTarget;

    /// <summary>
    /// 1-based number of the cell being shot at, so targetCenters[currentTarget - 1] is its centre.
    /// Captured frames are ignored once it passes DianasH * DianasV.
    /// </summary>
    private uint currentTarget = 1u;

    /// <summary>
    /// Value passed to the target's scoring and stored with each shot: half of toleranceInput,
    /// clamped to 1..10 by StartCapture.
    /// </summary>
    private float tolerance;

    /// <summary>
    /// Pause length in tenths of a second. At 0, frames are analysed. Any other value makes
    /// FindImpact skip analysis until OnImageCapturedBmp sees that much time has passed since
    /// pauseStart.
    /// </summary>
    private int pauseTicks;

    private DateTime pauseStart = DateTime.Now;

    /// <summary>
    /// Frame source while a Touchless camera is open. While it is non-null and its Camera is the
    /// selected camera, StartFraming, StartCapture and ToggleAlignment return without doing
    /// anything. CloseCamera sets it back to null.
    /// </summary>
    private Touchless.Vision.Camera.CameraFrameSource frameSource;

    /// <summary>
    /// True between StartFraming and ConfirmFraming. SetFramePoint only takes points while it is
    /// set, and DrawOverlay only draws framePoints as crosses while it is set.
    /// </summary>
    private bool framing;

    /// <summary>
    /// One-shot request to draw the cell centres and framing circles. DrawOverlay draws them once
    /// and then clears it.
    /// </summary>
    private bool showFraming;

    /// <summary>
    /// Set when a session must end. DrawOverlay then arms a 1-second timer whose OnTimerElapsed
    /// runs the finishing branch, which clears the flag again.
    /// </summary>
    private bool finishRequested;

    /// <summary>
    /// Set by StartCapture so the next timer tick runs the starting branch of OnTimerElapsed.
    /// </summary>
    private bool startRequested;

    private bool capturing;

    /// <summary>
    /// Skip flag for the frame handlers: a frame that arrives while it is true is dropped.
    /// </summary>
    private bool processingFrame;

    /// <summary>
    /// True while a capture session runs. DrawOverlay draws the score bubble and sends the cell
    /// number only while it is set.
    /// </summary>
    private bool sessionActive;

    private int referenceFlag;

    /// <summary>
    /// Pixel radius around each framing point in which an impact is rejected. The value -1 turns
    /// this off, since no distance is ever &lt;= -1.
    /// </summary>
    private int framingRadius = -1;

    /// <summary>
    /// Points picked on the preview, one slot per framing mark of the target (PuntosEncuadre). The
    /// value (-1, -1) marks an unset slot.
    /// </summary>
    private System.Drawing.Point[] framePoints;

    /// <summary>
    /// Cell centres that the target computes from framePoints in ConfirmFraming. Index 0 holds cell
    /// 1.
    /// </summary>
    private System.Drawing.Point[] targetCenters;

    /// <summary>
    /// Impact rules, evaluated in list order. The order fixes which character of the T/F pattern
    /// each rule writes.
    /// </summary>
    private List<ImpactRule> rules = new List<ImpactRule>();

    /// <summary>
    /// Marks drawn by DrawOverlay. They are cleared when framing or capture starts and on every
    /// alignment frame.
    /// </summary>
    private List<ImpactMark> marks = new List<ImpactMark>();

    /// <summary>
    /// Target loaded by LoadSelection, which supplies the cell layout, framing, shot validity and
    /// scoring. Most frame, framing and capture methods dereference it, so a target must be loaded
    /// first.
    /// </summary>
    private DianaBase target;

    /// <summary>
    /// Current choices for the shot record. Each field pairs a numeric key with a label, and
    /// CheckReady treats keys of 0 or less as unset.
    /// </summary>
    private DatosDisparoTirador shotData;

    /// <summary>
    /// Last impact found by FindImpact. Its Valoracion tells OnImageCapturedBmp whether the current
    /// frame holds a shot.
    /// </summary>
    private PuntoImpacto impact;

    /// <summary>
    /// Expected impact area in pixels, passed to TamRel and stored in TamMedio. 144 is 12 x 12, the
    /// value SetReferenceSize(12) would set.
    /// </summary>
    private int referenceSize = 144;

    /// <summary>
    /// Id of today's match record, found or created by StartCapture and stored with each shot.
    /// </summary>
    private int idJornada;

    private Semaphore semaphore;

    private int frameCount;

    /// <summary>
    /// Shots counted for the session, including rows read by LoadPreviousShots. The finishing
    /// branch only marks and unloads the target when this is above 0.
    /// </summary>
    private int shotCount;

    private bool alignmentMode;

    /// <summary>
    /// Side in pixels of each alignment patch: a third of the horizontal gap between the first two
    /// cell centres.
    /// </summary>
    private int alignmentSize;

    /// <summary>
    /// Counts quiet frames modulo 64. A quiet frame replaces the reference only when this is 0.
    /// </summary>
    private int refreshCounter;

    private bool cameraRunning;

    /// <summary>
    /// Score of the last saved shot, shown in the bubble. A score of 0 or less shows as '-'.
    /// </summary>
    private int lastScore;

    /// <summary>
    /// Sum of the positive scores in the session, including stored shots that were resumed.
    /// </summary>
    private int totalScore;

    /// <summary>
    /// Number of cells (DianasH * DianasV), taken at StartCapture. Above 1, DrawOverlay sends the
    /// cell number instead of the total.
    /// </summary>
    private int targetCount;

    /// <summary>
    /// Text queued after a shot and sent when the pause ends, on single-cell targets only. An empty
    /// string means nothing is queued.
    /// </summary>
    private string pendingMessage = string.Empty;

    private Color backColor = SystemColors.Control;

    /// <summary>
    /// Detection level. Seeds need a channel difference of threshold + 15, filled pixels a
    /// neighbourhood sum of 4 * threshold, and impacts an average of threshold + 5. At the default
    /// 25 these are 40, 100 and 30. SetThresholdLevel sets it to 50 - level.
    /// </summary>
    private int threshold = 25;

    private int maxSpread = 12;

    /// <summary>
    /// Cameras whose name matches app.Camara: Touchless Camera objects first, then add-on
    /// IEsniperCamera instances.
    /// </summary>
    private List<object> cameras = new List<object>();

    /// <summary>
    /// Index of the camera in use: 0 when any camera matched, -1 otherwise. Camera methods index
    /// cameras with it, so with -1 they throw.
    /// </summary>
    private int cameraIndex = -1;

    /// <summary>
    /// Limit on a shot's distance from the cell centre. When it is above 0, shots at or beyond it
    /// are drawn as misses and not saved. It is reset to 0 when a session ends.
    /// </summary>
    private double maxDeviation;

    /// <summary>
    /// Shots per cell, set by the SHOTS command. StartCapture refuses to start while it is 0. It is
    /// reset to 0 when a session ends or when the target class changes.
    /// </summary>
    private int shotsPerTarget;

    /// <summary>
    /// When set, each shot moves on to the next cell and shotsRemaining counts rounds. In this
    /// mode, stored shots make LoadPreviousShots fail.
    /// </summary>
    private bool alternateTargets;

    /// <summary>
    /// One-shot timer whose Elapsed runs OnTimerElapsed. Each place that creates a new one closes
    /// the old one first.
    /// </summary>
    private System.Timers.Timer timer;

    /// <summary>
    /// While this is true, CheckReady returns before checking anything.
    /// </summary>
    private bool framingLocked;

    private bool dataComplete;

    private bool freeTarget;

    private bool useClassCode;

    /// <summary>
    /// Raw value from the VM command. StartCapture halves it, so the default 5 gives a tolerance of
    /// 2.5.
    /// </summary>
    private float toleranceInput = 5f;

    private int classCode;

    /// <summary>
    /// Colour of accepted marks. It is taken from shotData.ColorTirador at session start and stored
    /// with each shot.
    /// </summary>
    private Color shooterColor = Color.Red;

    /// <summary>
    /// Number used in the next published file name. It cycles through 1..10, so only ten files are
    /// ever rewritten.
    /// </summary>
    private int snapshotIndex = 1;

    /// <summary>
    /// Set by the preview callback and read by RunMessageLoop, which then closes the camera on its
    /// own thread. OnImageLeidaBmp ignores frames while it is true.
    /// </summary>
    private bool closeRequested;

    public ShootingController(IESniperAppWeb aplicacion)
    {
        // Sets up the shot data, the impact rules and the valid patterns. Cameras are only loaded
        // when RunMessageLoop starts.
        app = aplicacion;
        shotData = new DatosDisparoTirador();
        InitializeRules();
        InitializePatterns();
    }
    internal void RunMessageLoop()
    {
        // Runs once before the loop, because every camera command indexes cameras with
        // cameraIndex.
        LoadCameras();
        // Polls without waiting and handles at most one command per pass. Any exception in a
        // handler is printed and the loop goes on, so a bad value such as a non-numeric SHOTS only
        // drops that command.
        for (; ; )
        {
            try
            {
                MessageData result = new MessageData { comando = "", mensaje = "" };

                result = app.GetMessage();
                // An empty command means there is nothing to do on this pass; the close check
                // below still runs.
                if (result.comando != string.Empty)
                {
                    Console.WriteLine("Mensaje :" + result.comando + "," + result.mensaje);

                    switch (result.comando)
                    {
                        // Sets the target key from the message, with a black colour placeholder,
                        // and loads the target. Key 0 makes LoadSelection report an error; key -1
                        // is loaded without the database.
                        case "START":
                            shotData.Diana = new ParClaveValor<ParClaveValor<int, Color>, string>(new ParClaveValor<int, Color>(int.Parse(result.mensaje), Color.Black), string.Empty);
                            LoadSelection("Q");
                            break;
                        // Control actions: start framing, confirm points, capture, cancel, stop,
                        // or the alignment toggle.
                        case "OPTIONS":
                            HandleCommand(result.mensaje);
                            break;
                        // The message is 'x;y' in image pixels, for example '320;240'. A missing
                        // part or a non-number throws, and the command is dropped.
                        case "SIGHT":
                            string[] str = result.mensaje.Split(';');
                            Point pm = new Point();
                            pm.X = int.Parse(str[0]);
                            pm.Y = int.Parse(str[1]);
                            SetFramePoint(pm);
                            break;
                        // Replies with the list of targets built by SendTargetList.
                        case "GET_CAMERAS":
                            SendTargetList();
                            break;
                        case "GET_VALUES":
                            SendShotData();
                            break;
                        // Shots per cell. CAPTURAR refuses to start while this is 0.
                        case "SHOTS":
                            shotsPerTarget = int.Parse(result.mensaje);
                            break;
                        // Accepts '.' or ',' as the decimal separator through ParseLocalDouble.
                        case "VM":
                            toleranceInput = (float)ParseLocalDouble(result.mensaje);
                            break;
                        case "MXS":
                            maxSpread = int.Parse(result.mensaje);
                            break;
                        // Deviation limit; 0 turns it off.
                        case "RUIDO":
                            maxDeviation = ParseLocalDouble(result.mensaje);
                            break;
                        // 'T' turns the flag on; any other text turns it off. METROS below works
                        // the same way for alternating cells.
                        case "CODECLS":
                            useClassCode = result.mensaje == "T";
                            break;
                        case "METROS":
                            alternateTargets = result.mensaje == "T";
                            break;
                        // This command and the field commands below store the numeric key with an
                        // empty label. LoadSelection with an empty selection only reruns
                        // CheckReady.
                        case "ARMA":
                            shotData.Arma = new ParClaveValor<int, string>(Convert.ToInt32(result.mensaje), string.Empty);
                            LoadSelection(string.Empty);
                            break;
                        case "DISTANCIA":
                            shotData.Distancia = new ParClaveValor<int, string>(Convert.ToInt32(result.mensaje), string.Empty);
                            LoadSelection(string.Empty);
                            break;
                        case "LUZ":
                            shotData.Luz = new ParClaveValor<int, string>(Convert.ToInt32(result.mensaje), string.Empty);
                            LoadSelection(string.Empty);
                            break;
                        case "MODALIDAD":
                            shotData.Modalidad = new ParClaveValor<int, string>(Convert.ToInt32(result.mensaje), string.Empty);
                            LoadSelection(string.Empty);
                            break;
                        case "MUNICION":
                            shotData.Municion = new ParClaveValor<int, string>(Convert.ToInt32(result.mensaje), string.Empty);
                            LoadSelection(string.Empty);
                            break;
                        case "OPTICA":
                            shotData.Optica = new ParClaveValor<int, string>(Convert.ToInt32(result.mensaje), string.Empty);
                            LoadSelection(string.Empty);
                            break;
                        case "POSICION":
                            shotData.Posicion = new ParClaveValor<int, string>(Convert.ToInt32(result.mensaje), string.Empty);
                            LoadSelection(string.Empty);
                            break;
                        case "PRESION":
                            shotData.Presion = new ParClaveValor<int, string>(Convert.ToInt32(result.mensaje), string.Empty);
                            LoadSelection(string.Empty);
                            break;
                        case "PROPULSION":
                            shotData.Propulsion = new ParClaveValor<int, string>(Convert.ToInt32(result.mensaje), string.Empty);
                            LoadSelection(string.Empty);
                            break;
                        // Stores the shooter card key and loads that card, whose values then
                        // overwrite the matching shot data fields.
                        case "TTIRO":
                            shotData.TTiro = new ParClaveValor<int, string>(Convert.ToInt32(result.mensaje), string.Empty);
                            LoadSelection("T");
                            break;
                        case "TEMP":
                            shotData.Temperatura = new ParClaveValor<int, string>(Convert.ToInt32(result.mensaje), string.Empty);
                            LoadSelection(string.Empty);
                            break;
                        case "TIRADOR":
                            shotData.Tirador = new ParClaveValor<int, string>(Convert.ToInt32(result.mensaje), string.Empty);
                            LoadSelection(string.Empty);
                            break;
                        case "VIENTO":
                            shotData.Viento = new ParClaveValor<int, string>(Convert.ToInt32(result.mensaje), string.Empty);
                            LoadSelection(string.Empty);
                            break;
                        // Stores the file at this working-folder path through SaveImage; the
                        // result is not used.
                        case "GETIMG":
                            ConnectionState state = app.Conexion.State;
                            SaveImage(Path.Combine(app.RutaTrabajo, "img.ext"));
                            break;
                        // Sends all option lists through SendLists.
                        case "IMAGEN":
                            SendLists();
                            break;
                        // The camera is closed before the host terminates. This is the only way
                        // out of the loop.
                        case "EXIT":
                            StopCamera();
                            app.Terminate();
                            return;
                    }
                }

                // A preview frame asked for the camera to close. Closing happens here on the
                // loop's thread, and clearing the flag lets later preview frames through again.
                if (closeRequested)
                {
                    CloseCamera();
                    closeRequested = false;
                }
            }
            catch (Exception eex)
            {
                Console.WriteLine(eex.Message);
            }

        }
    }

    internal double ParseLocalDouble(string texto)
    {
        return Convert.ToDouble(texto.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator).Replace(",", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator));
    }
    /// <summary>
    /// Hace el procesamiento de las operaciones de control
    /// </summary>
    /// <param name="comando">Accion a realizar</param>
    internal void HandleCommand(string comando)
    {
        // The alignment toggle is compared against a label from Labels before the switch. A
        // command that matches no case is ignored.
        if (comando == Labels.qc(-1902780275))
        {
            ToggleAlignment();
            return;
        }
        switch (comando)
        {
            case "LEER":
                StartFraming();
                break;
            case "PUNTOS":
                ConfirmFraming();
                break;
            case "CAPTURAR":
                StartCapture();
                break;
            case "ANULAR":
                CancelCapture();
                break;
            case "PARAR":
                FinishCapture();
                break;
        }
    }

    /// <summary>
    /// Obtiene la lista de dianas
    /// </summary>
    private void SendTargetList()
    {
        // The connection is opened here and closed in finally, so a failing query still closes it.
        try
        {
            app.Conexion.Open();
            // One row per target, with the largest TV among its value rows. isnull turns a missing
            // CodCls into 9, one of the classes shown without a distance.
            string sCom = "SELECT Codigo, Descripcion, TB, N, Color, isnull(CodCls,9) CodCls, MAX(TV) TV FROM TiradaDianas TD " +
                "INNER JOIN TiradaDianasV TDV ON TDV.CodDiana = TD.Codigo GROUP BY Codigo, Descripcion, TB, N, Color, CodCls ORDER BY Descripcion";
            DbDataReader rs;
            DbCommand cmdrs = app.Conexion.CreateCommand();
            cmdrs.CommandText = sCom;
            List<ParClaveValor<ParClaveValor<int, string>, string>> lista = new List<ParClaveValor<ParClaveValor<int, string>, string>>();

            rs = cmdrs.ExecuteReader();
            while (rs.Read())
            {
                // Grid text appears only when TB * N is above 1. For example, TB 2 and N 3 give '2
                // x 3', while a 1 x 1 target gets none.
                string rejilla = ((Convert.ToInt32(rs["TB"]) * Convert.ToInt32(rs["N"])) > 1) ? rs["TB"].ToString() + " x " + rs["N"].ToString() : string.Empty;
                string distancia = string.Empty;

                int cls = Convert.ToInt32(rs["CodCls"]);
                // Classes 4, 5, 6, 9, 10 and 13 show no distance. Other classes get TV with one
                // decimal in the current culture, so 10 gives '10.0m '.
                if ((cls != 4) && (cls != 10) && (cls != 9) && (cls != 5) && (cls != 6) && (cls != 13))
                    distancia = (Convert.ToSingle(rs["TV"])).ToString("0.0") + "m ";

                // modalidad is the fixed Spanish name that goes into the key. modalidadTexto is
                // the display name, which is Spanish only when app.Idioma is 'spa'. An empty Color
                // column keeps the free-shot default.
                string modalidad = "Tiro libre";
                string modalidadTexto = (app.Idioma == "spa") ? "Tiro libre" : "Free Shot";
                if (rs["Color"].ToString() != string.Empty)
                {
                    int i = Convert.ToInt32(rs["Color"]);

                    // The stored integer is compared with ToArgb of opaque colours. Only an exact
                    // match with one of these four values changes the modality; any other value
                    // keeps the default.
                    if (i == Color.FromArgb(128, 255, 255).ToArgb())
                    {
                        modalidad = "Suizo";
                        modalidadTexto = (app.Idioma == "spa") ? "Suizo" : "Swiss";

                    }
                    else if (i == Color.FromArgb(255, 128, 0).ToArgb())
                    {
                        modalidad = "Estándar";
                        modalidadTexto = (app.Idioma == "spa") ? "Estándar" : "Standard";
                    }
                    else if (i == Color.FromArgb(128, 255, 0).ToArgb())
                    {
                        modalidad = "AEPC";
                        modalidadTexto = (app.Idioma == "spa") ? "AEPC" : "AEPC";
                    }
                    else if (i == Color.FromArgb(0, 0, 0).ToArgb())
                    {
                        modalidad = "Duelo";
                        modalidadTexto = (app.Idioma == "spa") ? "Duelo" : "Duel";
                    }
                }

                // The key pairs the code with the modality name. The text is 'code|' followed by
                // the distance, the grid, and a bracketed part holding a column named by Labels
                // and the display name.
                lista.Add(new ParClaveValor<ParClaveValor<int, string>, string>(
                    new ParClaveValor<int, string>(Convert.ToInt32(rs["Codigo"]), modalidad),
                    rs["Codigo"].ToString() + "|" + distancia + rejilla + "(" + rs[Labels.qc(-1902779704)].ToString() + Labels.qc(-1902779687) + modalidadTexto + ")"));

            }
            rs.Close();

            // Sorted by ParClaveValor's own comparison before anything is sent.
            lista.Sort();
            List<ParClaveValor<string, string>> lsSalida = new List<ParClaveValor<string, string>>();
            foreach (ParClaveValor<ParClaveValor<int, string>, string> o in lista)
            {
                // Each entry's text becomes 'code|modality|description', and all entries go under
                // the same key.
                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.kb(), o.Clave().Clave() + "|" + o.Clave().Valor() + "|" + o.Valor()));
            }
            app.SendMessageList(lsSalida);
        }
        finally
        {
            app.Conexion.Close();
        }
    }
    /// <summary>
    /// Obtiene los datos del disparo actual
    /// </summary>
    private void SendShotData()
    {
        // Sends eleven 'key|id' entries, one per shot data field; Tirador, Modalidad and Diana are
        // not included. Clave() is called on every listed field, so each must already hold a
        // value.
        List<ParClaveValor<string, string>> lsSalida = new List<ParClaveValor<string, string>>();

        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.kc(), MessageKeys.ie() + "|" + shotData.Arma.Clave().ToString()));
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.kc(), MessageKeys.ii() + "|" + shotData.Distancia.Clave().ToString()));
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.kc(), MessageKeys.ij() + "|" + shotData.Luz.Clave().ToString()));
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.kc(), MessageKeys.il() + "|" + shotData.Municion.Clave().ToString()));
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.kc(), MessageKeys.im() + "|" + shotData.Optica.Clave().ToString()));
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.kc(), MessageKeys.io() + "|" + shotData.Posicion.Clave().ToString()));
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.kc(), MessageKeys.iq() + "|" + shotData.Propulsion.Clave().ToString()));
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.kc(), MessageKeys.ip() + "|" + shotData.Presion.Clave().ToString()));
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.kc(), MessageKeys.it() + "|" + shotData.Temperatura.Clave().ToString()));
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.kc(), MessageKeys.iv() + "|" + shotData.Viento.Clave().ToString()));
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.kc(), MessageKeys.ir() + "|" + shotData.TTiro.Clave().ToString()));

        app.SendMessageList(lsSalida);
    }
    /// <summary>
    /// Inicializa los elementos para calcular la valoracion de las dianas
    /// </summary>
    private void InitializeRules()
    {
        // Twelve rules in a fixed order: five JUECES rules with limits 0.27, 0.27-0.4, 0.4-3.5,
        // 3.5-8 and 8, one TAMAÑO threshold, five ARMAS rules with limits 0.2, 0.2-0.4, 0.4-2.5,
        // 2.5-4 and 4, and a final threshold. Each rule gives one T/F character, so reordering or
        // adding rules changes every pattern that validPatterns must hold.
        rules.Add(new ThresholdRule(0.27, "JUECES"));

        rules.Add(new RangeCondition(0.27, 0.4, "JUECES"));

        rules.Add(new RangeCondition(0.4, 3.5, "JUECES"));

        rules.Add(new RangeCondition(3.5, 8.0, "JUECES"));

        rules.Add(new ThresholdCondition(8.0, "JUECES"));

        // With the starting threshold of 25, this limit is 50 - 25 + 15 = 40. That equals the
        // threshold + 15 that SetThresholdLevel later writes into this rule.
        rules.Add(new ThresholdCondition(50 - threshold + 15, "TAMAÑO"));

        rules.Add(new ThresholdRule(0.2, "ARMAS"));

        rules.Add(new RangeCondition(0.2, 0.4, "ARMAS"));

        rules.Add(new RangeCondition(0.4, 2.5, "ARMAS"));

        rules.Add(new RangeCondition(2.5, 4, "ARMAS"));

        rules.Add(new ThresholdCondition(4, "ARMAS"));

        rules.Add(new ThresholdCondition(0.3, Labels.qc(-1902779874)));
    }
    /// <summary>
    /// Calcula la superficie de un impacto a partir de un punto
    /// </summary>
    /// <param name="x">Coordenada X del punto</param>
    /// <param name="y">Coordenada Y del punto</param>
    /// <param name="p">Punto de impacto</param>
    private void FillImpact(int x, int y, PuntoImpacto p)
    {
        // Grows the impact from the seed with a 4-connected flood fill over diffPixels. It uses an
        // explicit stack instead of recursion and a bit per pixel for accepted pixels. Each
        // accepted pixel goes to p.NuevoPunto with its difference colour. Once more than 2000
        // pixels qualify, p.Clear(x, y) is called and the fill stops, so a larger region is
        // dropped rather than measured.
        int i = x + y * imageSize.Width;

        Stack<int> s = new Stack<int>();
        s.Push(i);

        BitArray b = new BitArray(imageSize.Width * imageSize.Height);
        int acu = 0;

        // d spans two rows, so j - d - 2 is the pixel two up and two left. The tests below
        // therefore read the four diagonal neighbours at distance 2.
        int d = 2 * imageSize.Width;
        // Acceptance sum: the pixel's strongest channel plus the strongest channel of each
        // diagonal neighbour that lies inside the image. With threshold 25, u is 100. A centre of
        // 40 with four neighbours of 15 reaches it, and a pixel with zero difference still passes
        // if its neighbours add up to 100.
        int u = 4 * threshold;
        while (s.Count > 0)
        {
            int j = s.Pop();
            System.Drawing.Point pc = new System.Drawing.Point(j % imageSize.Width, j / imageSize.Width);

            int red = (diffPixels[j] & 0xff0000) >> 16;
            int green = (diffPixels[j] & 0x00ff00) >> 8;
            int blue = (diffPixels[j] & 0x0000ff);
            int c = Math.Max(red, Math.Max(green, blue));

            // X > 1 and Y > 1 keep x - 2 and y - 2 inside the image, and the next three tests
            // bound x + 2 and y + 2 the same way. Neighbours outside the image are simply left out
            // of the sum.
            if (pc.X > 1 && pc.Y > 1)
            {
                int redVecino = (diffPixels[j - d - 2] & 0xff0000) >> 16;
                int greenVecino = (diffPixels[j - d - 2] & 0x00ff00) >> 8;
                int blueVecino = (diffPixels[j - d - 2] & 0x0000ff);
                c += Math.Max(redVecino, Math.Max(greenVecino, blueVecino));
            }
            if (pc.X > 1 && pc.Y < imageSize.Height - 2)
            {
                int redVecino = (diffPixels[j + d - 2] & 0xff0000) >> 16;
                int greenVecino = (diffPixels[j + d - 2] & 0x00ff00) >> 8;
                int blueVecino = (diffPixels[j + d - 2] & 0x0000ff);
                c += Math.Max(redVecino, Math.Max(greenVecino, blueVecino));
            }
            if (pc.X < imageSize.Width - 2 && pc.Y > 1)
            {
                int redVecino = (diffPixels[j - d + 2] & 0xff0000) >> 16;
                int greenVecino = (diffPixels[j - d + 2] & 0x00ff00) >> 8;
                int blueVecino = (diffPixels[j - d + 2] & 0x0000ff);
                c += Math.Max(redVecino, Math.Max(greenVecino, blueVecino));
            }
            if (pc.X < imageSize.Width - 2 && pc.Y < imageSize.Height - 2)
            {
                int redVecino = (diffPixels[j + d + 2] & 0xff0000) >> 16;
                int greenVecino = (diffPixels[j + d + 2] & 0x00ff00) >> 8;
                int blueVecino = (diffPixels[j + d + 2] & 0x0000ff);
                c += Math.Max(redVecino, Math.Max(greenVecino, blueVecino));
            }
            // A pixel can be pushed several times before it is accepted, so the visited bit is
            // checked again when it is popped.
            if (!b.Get(j) && c >= u)
            {
                b.Set(j, true);
                acu++;
                if (acu > 2000)
                {
                    p.Clear(x, y);
                    return;
                }
                else
                {
                    p.NuevoPunto(pc.X, pc.Y, red, green, blue);
                    // Neighbours are pushed only if they are inside the image and not yet
                    // accepted. A rejected pixel may be tested again from another side and gives
                    // the same result.
                    if (pc.X > 0 && !b.Get(j - 1)) s.Push(j - 1);
                    if (pc.Y > 0 && !b.Get(j - imageSize.Width)) s.Push(j - imageSize.Width);
                    if (pc.X + 1 < imageSize.Width && !b.Get(j + 1)) s.Push(j + 1);
                    if (pc.Y + 1 < imageSize.Height && !b.Get(j + imageSize.Width)) s.Push(j + imageSize.Width);
                }
            }
        }
    }
    /// <summary>
    /// Busca el punto de maxima variacion en la imagen
    /// </summary>
    private void FindImpact()
    {
        // The previous impact is marked invalid first. During a pause no new impact is built, so
        // OnImageCapturedBmp sees no shot.
        if (impact != null)
        {
            impact.Valoracion = false;
        }
        // During a pause, diffPixels keeps the reference pixels untouched, and those are what
        // OnImageCapturedBmp copies back.
        if (pauseTicks == 0)
        {
            int[] px = diffPixels;
            int i = 0;
            int twoRows = 2 * imageSize.Width;
            int threeRows = 3 * imageSize.Width;
            int variacionGlobal = 0;
            int rojoPunto = 0, verdePunto = 0, azulPunto = 0;
            // A scoring centre needs a strongest channel difference of threshold + 15, which is 40
            // by default.
            int minimo = threshold + 15;
            System.Drawing.Point pm = new System.Drawing.Point(0, 0);

            for (int v2 = 0; v2 < imageSize.Height; v2++)
            {
                for (int v1 = 0; v1 < imageSize.Width; v1++)
                {
                    int rojoEst = (px[i] & 0xff0000) >> 16;
                    int verdeEst = (px[i] & 0x00ff00) >> 8;
                    int azulEst = (px[i] & 0x0000ff);
                    int rojoCam = (cameraPixels[i] & 0xff0000) >> 16;
                    int verdeCam = (cameraPixels[i] & 0x00ff00) >> 8;
                    int azulCam = (cameraPixels[i] & 0x0000ff);

                    int absA = (rojoEst > rojoCam) ? rojoEst - rojoCam : rojoCam - rojoEst;
                    int absB = (verdeEst > verdeCam) ? verdeEst - verdeCam : verdeCam - verdeEst;
                    int absC = (azulEst > azulCam) ? azulEst - azulCam : azulCam - azulEst;
                    // A pixel counts as unchanged when at least two channels differ by less than
                    // 40, and then all three are zeroed. Reference (100,100,100) against camera
                    // (150,120,90) gives 50, 20, 10 and is zeroed. Against (150,160,90) it gives
                    // 50, 60, 10 and is kept.
                    int igual = 0;
                    if (absA < 40) igual++;
                    if (absB < 40) igual++;
                    if (absC < 40) igual++;
                    if (igual >= 2)
                    {
                        absA = 0;
                        absB = 0;
                        absC = 0;
                    }
                    // From this point on, diffPixels no longer holds the reference value for this
                    // pixel.
                    px[i] = (absA << 16) + (absB << 8) + absC;

                    // Scoring is centred three rows above and three columns left of the current
                    // pixel (c = i - 3 rows - 3). Every neighbour up to three rows below and three
                    // columns right of c, i itself at most, has therefore already been turned into
                    // a difference. The first six rows and the outer three columns are never
                    // scored, and rows in the last three are never candidate centres.
                    if (v2 >= 6 && v1 >= 6)
                    {
                        int c = i - 3 * imageSize.Width - 3;

                        // Only centres that are strong enough on their own are scored, which
                        // avoids the neighbour sum for every other pixel.
                        if (Math.Max(px[c] & 0x0000ff, Math.Max((px[c] & 0x00ff00) >> 8, (px[c] & 0xff0000) >> 16)) >= minimo)
                        {
                            // n, m and f are the diagonal neighbours at distances 1, 2 and 3 from
                            // c. Since c is three rows and three columns back from the scan point,
                            // f4 = c + 3 + 3 rows is i itself.
                            int n1 = c - 1 - imageSize.Width;
                            int n2 = c - 1 + imageSize.Width;
                            int n3 = c + 1 - imageSize.Width;
                            int n4 = c + 1 + imageSize.Width;
                            int m1 = c - 2 - twoRows;
                            int m2 = c - 2 + twoRows;
                            int m3 = c + 2 - twoRows;
                            int m4 = c + 2 + twoRows;
                            int f1 = c - 3 - threeRows;
                            int f2 = c - 3 + threeRows;
                            int f3 = c + 3 - threeRows;
                            int f4 = c + 3 + threeRows;

                            // Score = centre + 2 x ring at distance 1 + 3 x ring at 2 + 4 x ring
                            // at 3, each term being a strongest channel. A centre of 60 with every
                            // neighbour at 50 scores 60 + 2*200 + 3*200 + 4*200 = 1860.
                            int variacion = Math.Max(px[c] & 0x0000ff, Math.Max((px[c] & 0x00ff00) >> 8, (px[c] & 0xff0000) >> 16)) +
                                        2 * (Math.Max(px[n1] & 0x0000ff, Math.Max((px[n1] & 0x00ff00) >> 8, (px[n1] & 0xff0000) >> 16)) +
                                        Math.Max(px[n2] & 0x0000ff, Math.Max((px[n2] & 0x00ff00) >> 8, (px[n2] & 0xff0000) >> 16)) +
                                        Math.Max(px[n3] & 0x0000ff, Math.Max((px[n3] & 0x00ff00) >> 8, (px[n3] & 0xff0000) >> 16)) +
                                        Math.Max(px[n4] & 0x0000ff, Math.Max((px[n4] & 0x00ff00) >> 8, (px[n4] & 0xff0000) >> 16)))
                                         + 3 * (Math.Max(px[m1] & 0x0000ff, Math.Max((px[m1] & 0x00ff00) >> 8, (px[m1] & 0xff0000) >> 16)) +
                                        Math.Max(px[m2] & 0x0000ff, Math.Max((px[m2] & 0x00ff00) >> 8, (px[m2] & 0xff0000) >> 16)) +
                                        Math.Max(px[m3] & 0x0000ff, Math.Max((px[m3] & 0x00ff00) >> 8, (px[m3] & 0xff0000) >> 16)) +
                                        Math.Max(px[m4] & 0x0000ff, Math.Max((px[m4] & 0x00ff00) >> 8, (px[m4] & 0xff0000) >> 16)))
                                         + 4 * (Math.Max(px[f1] & 0x0000ff, Math.Max((px[f1] & 0x00ff00) >> 8, (px[f1] & 0xff0000) >> 16)) +
                                        Math.Max(px[f2] & 0x0000ff, Math.Max((px[f2] & 0x00ff00) >> 8, (px[f2] & 0xff0000) >> 16)) +
                                        Math.Max(px[f3] & 0x0000ff, Math.Max((px[f3] & 0x00ff00) >> 8, (px[f3] & 0xff0000) >> 16)) +
                                        Math.Max(px[f4] & 0x0000ff, Math.Max((px[f4] & 0x00ff00) >> 8, (px[f4] & 0xff0000) >> 16)));

                            // Strict > keeps the first best centre in scan order on ties, so the
                            // upper and then the leftmost one wins.
                            if (variacion > variacionGlobal)
                            {
                                variacionGlobal = variacion;
                                rojoPunto = (px[c] & 0xff0000) >> 16;
                                verdePunto = (px[c] & 0x00ff00) >> 8;
                                azulPunto = (px[c] & 0x0000ff);

                                // v1 - 3 and v2 - 3 are the coordinates of c, not of the scan
                                // point.
                                pm.X = v1 - 3;
                                pm.Y = v2 - 3;
                            }
                        }
                    }
                    i++;
                }
            }

            // If no centre passed, pm stays (0,0) with zero colour, and an impact is still built
            // and filled there for the checks below.
            impact = new PuntoImpacto(pm.X, pm.Y, rojoPunto, verdePunto, azulPunto);
            FillImpact(pm.X, pm.Y, impact);

            // An impact whose centre lies within framingRadius of any framing point is rejected.
            // With framingRadius -1 this never happens.
            bool onFramingMark = false;
            foreach (System.Drawing.Point fp in framePoints)
            {
                double dis = Math.Sqrt((fp.X - impact.Centro.X) * (fp.X - impact.Centro.X) + (fp.Y - impact.Centro.Y) * (fp.Y - impact.Centro.Y));
                if (dis <= framingRadius)
                {
                    onFramingMark = true;
                    break;
                }
            }

            // Offset from the current cell's centre as projected by the target. It is used by
            // DisparoValido here and for scoring and deviation in OnImageCapturedBmp.
            System.Drawing.PointF pp = target.DistanciaPuntosProyectada(impact.Centro, new System.Drawing.PointF(targetCenters[currentTarget - 1].X, targetCenters[currentTarget - 1].Y));

            // Rejected when any of these holds: the average difference is under threshold + 5, the
            // size relative to referenceSize is 0.18 or less, the impact sits on a framing mark,
            // or the target says the point is not a valid shot for this cell.
            if ((impact.BMedio < (threshold + 5)) || (impact.TamRel(referenceSize) <= 0.18f) || onFramingMark || (!target.DisparoValido(pp, (int)currentTarget)))
            {
                impact.Valoracion = false;
            }
            else
            {
                impact.TamMedio = referenceSize;

                string pattern = string.Empty;
                // Each rule is first given the impact and then asked for its result, which adds
                // 'T' or 'F'. The impact is valid only if the whole string is in validPatterns.
                foreach (ImpactRule rule in rules)
                {
                    rule.Evaluate(impact);
                    if (rule.Evaluate())
                    {
                        pattern += "T";
                    }
                    else
                    {
                        pattern += "F";
                    }
                }
                impact.Valoracion = validPatterns.Contains(pattern);
            }
        }
    }
    /// <summary>
    /// Inicializa los parametros de valoracion
    /// </summary>
    private void InitializePatterns()
    {
        // Both lists are cleared before being filled, so calling this again does not duplicate
        // entries.
        validPatterns.Clear();
        secondaryPatterns.Clear();
        validPatterns.AddRange(MessageKeys.kn().Split(';'));
        secondaryPatterns.AddRange(MessageKeys.km().Split(';'));
    }
    /// <summary>
    /// En modo depuracion coloca la manchita
    /// </summary>
    private void DrawDebugSpot()
    {
        // Runs only outside a pause, and draws on about one frame in twenty: Next(20) returns
        // 0..19 and only 10 counts.
        if (pauseTicks == 0)
        {
            Random r = new Random();
            if (r.Next(20) == 10)
            {
                int shots = shotsPerTarget;
                // Spots step 20 pixels along a line through the cell centre as shots are used.
                // With 5 shots per cell, 5 left gives 20 * (0 - 2) = -40, 3 left gives 0, and 1
                // left gives 40.
                int desp = 20 * (shots - shotsRemaining - (shots / 2));

                // A 16 x 16 disc, rotated about the cell centre by the target's AnguloDisparos so
                // the offset follows that angle.
                Rectangle rect = new Rectangle(targetCenters[currentTarget - 1].X + desp - 8, targetCenters[currentTarget - 1].Y - 8, 16, 16);
                Graphics g = Graphics.FromImage(currentImage);
                g.TranslateTransform(targetCenters[currentTarget - 1].X, targetCenters[currentTarget - 1].Y);
                g.RotateTransform(target.AnguloDisparos);
                g.TranslateTransform(-targetCenters[currentTarget - 1].X, -targetCenters[currentTarget - 1].Y);
                g.FillEllipse(Brushes.Black, rect);
            }
        }
    }
    /// <summary>
    /// Cierra la captura de camara
    /// </summary>
    private void CloseCamera()
    {
        // Needs cameraIndex to point at a camera. An add-on camera is closed and its events
        // released. For a Touchless camera, the frame source is released, its camera disposed and
        // frameSource cleared, which lets StartFraming, StartCapture and ToggleAlignment open it
        // again.
        if (cameras[cameraIndex] is IEsniperCamera)
        {

            ((IEsniperCamera)cameras[cameraIndex]).Close();
            ((IEsniperCamera)cameras[cameraIndex]).ReleaseEvents();
            cameraRunning = false;
        }
        else
        {
            // When no Touchless source is open, nothing happens.
            if (frameSource != null)
            {
                frameSource.ReleaseEvents();
                frameSource.Camera.Dispose();
                SetFrameSource(null);
            }
        }
    }
    /// <summary>
    /// Envia los datos del disparo a la torre
    /// </summary>
    /// <param name="tarjeta">Objeto de la base de datos</param>
    private void ApplyCard(ShooterRecord tarjeta)
    {
        // Copies each value the card holds (non-null) into shotData and adds a 'key|id' entry for
        // it; fields the card leaves null keep their values. Tirador, TTiro, Modalidad and Diana
        // are never taken from the card. Nothing is sent when the card holds no values.
        List<ParClaveValor<string, string>> lsSalida = new List<ParClaveValor<string, string>>();

        if (tarjeta.Arma() != null)
        {
            shotData.Arma = new ParClaveValor<int, string>(tarjeta.Arma().Value, string.Empty);
            lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.kc(), MessageKeys.ie() + "|" + shotData.Arma.Clave().ToString()));

        }

        if (tarjeta.Distancia() != null)
        {
            shotData.Distancia = new ParClaveValor<int, string>(tarjeta.Distancia().Value, string.Empty);
            lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.kc(), MessageKeys.ii() + "|" + shotData.Distancia.Clave().ToString()));
        }

        if (tarjeta.Luz() != null)
        {
            shotData.Luz = new ParClaveValor<int, string>(tarjeta.Luz().Value, string.Empty);
            lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.kc(), MessageKeys.ij() + "|" + shotData.Luz.Clave().ToString()));
        }

        if (tarjeta.Municion() != null)
        {
            shotData.Municion = new ParClaveValor<int, string>(tarjeta.Municion().Value, string.Empty);
            lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.kc(), MessageKeys.il() + "|" + shotData.Municion.Clave().ToString()));
        }

        if (tarjeta.Optica() != null)
        {
            shotData.Optica = new ParClaveValor<int, string>(tarjeta.Optica().Value, string.Empty);
            lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.kc(), MessageKeys.im() + "|" + shotData.Optica.Clave().ToString()));
        }

        if (tarjeta.Posicion() != null)
        {
            shotData.Posicion = new ParClaveValor<int, string>(tarjeta.Posicion().Value, string.Empty);
            lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.kc(), MessageKeys.io() + "|" + shotData.Posicion.Clave().ToString()));
        }

        if (tarjeta.Propulsion() != null)
        {
            shotData.Propulsion = new ParClaveValor<int, string>(tarjeta.Propulsion().Value, string.Empty);
            lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.kc(), MessageKeys.iq() + "|" + shotData.Propulsion.Clave().ToString()));
        }

        if (tarjeta.Presion() != null)
        {
            shotData.Presion = new ParClaveValor<int, string>(tarjeta.Presion().Value, string.Empty);
            lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.kc(), MessageKeys.ip() + "|" + shotData.Presion.Clave().ToString()));
        }

        if (tarjeta.Temperatura() != null)
        {
            shotData.Temperatura = new ParClaveValor<int, string>(tarjeta.Temperatura().Value, string.Empty);
            lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.kc(), MessageKeys.it() + "|" + shotData.Temperatura.Clave().ToString()));
        }

        if (tarjeta.Viento() != null)
        {
            shotData.Viento = new ParClaveValor<int, string>(tarjeta.Viento().Value, string.Empty);
            lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.kc(), MessageKeys.iv() + "|" + shotData.Viento.Clave().ToString()));
        }

        if (lsSalida.Count > 0)
            app.SendMessageList(lsSalida);
    }
    /// <summary>
    /// Cambia la fuente de imagenes de la camara
    /// </summary>
    private void SetFrameSource(CameraFrameSource source)
    {
        // Only stores the reference; it neither releases the old source nor starts the new one.
        if (frameSource == source)
        {
            return;
        }
        frameSource = source;
    }
    /// <summary>
    /// Abre la captura de camara
    /// </summary>
    private void OpenPreviewCamera()
    {
        // Opens the selected camera at 640 x 480 and 10 fps with the preview handlers. The frame
        // code relies on this size, since its pixel arrays hold exactly 640 * 480 values. A camera
        // of neither type stays closed, and errors are reported to the host instead of thrown.
        try
        {
            if (cameras[cameraIndex] is Touchless.Vision.Camera.Camera)
            {
                Touchless.Vision.Camera.Camera camera = (Touchless.Vision.Camera.Camera)cameras[cameraIndex];
                SetFrameSource(new CameraFrameSource(camera));
                this.frameSource.Camera.CaptureWidth = 640;
                this.frameSource.Camera.CaptureHeight = 480;
                this.frameSource.Camera.Fps = 10;
                this.frameSource.NewFrame += new Action<IFrameSource, Frame, double>(this.OnImageLeida);
                this.frameSource.StartFrameCapture();
            }
            else if (cameras[cameraIndex] is IEsniperCamera)
            {
                IEsniperCamera ec = (IEsniperCamera)cameras[cameraIndex];
                ec.Width = 640;
                ec.Height = 480;
                ec.Fps = 10;
                ec.OnNewImage += new Action<Bitmap>(this.OnImageLeidaBmp);
                ec.Start();
                this.cameraRunning = true;
            }
        }
        catch (Exception ex)
        {
            app.SendMessage(MessageKeys.jc(), ex.Message);
            Console.WriteLine(ex.Message);
        }
    }
    /// <summary>
    /// Abre la captura de camara
    /// </summary>
    private void OpenCaptureCamera()
    {
        try
        {
            // Same setup as the preview, but frames go to the capture handlers, and the last
            // preview clone is dropped from currentImage first.
            currentImage = null;
            if (cameras[cameraIndex] is Touchless.Vision.Camera.Camera)
            {
                Touchless.Vision.Camera.Camera camera = (Touchless.Vision.Camera.Camera)cameras[cameraIndex];
                SetFrameSource(new CameraFrameSource(camera));
                this.frameSource.Camera.CaptureWidth = 640;
                this.frameSource.Camera.CaptureHeight = 480;
                this.frameSource.Camera.Fps = 10;
                this.frameSource.NewFrame += new Action<IFrameSource, Frame, double>(this.OnImageCaptured);
                this.frameSource.StartFrameCapture();
            }
            else if (cameras[cameraIndex] is IEsniperCamera)
            {
                IEsniperCamera ec = (IEsniperCamera)cameras[cameraIndex];
                ec.Width = 640;
                ec.Height = 480;
                ec.Fps = 10;
                ec.OnNewImage += new Action<Bitmap>(this.OnImageCapturedBmp);
                ec.Start();
                this.cameraRunning = true;
                // A console add-on camera also reads its stored settings for this lane over the
                // message connection. That connection is closed again only if it is open.
                if (ec is IESniperConsoleCamera)
                {
                    try
                    {
                        app.ConexionMsg.Open();
                        ((IESniperConsoleCamera)ec).ReadCameraConfiguration(app.Puesto, app.ConexionMsg);
                    }
                    finally
                    {
                        if ((app.ConexionMsg.State & ConnectionState.Open) == ConnectionState.Open)
                        {
                            app.ConexionMsg.Close();
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            app.SendMessage(MessageKeys.jc(), ex.Message);
        }
    }
    /// <summary>
    /// Guarda la imagen con las marcas y avisa para su visualizacion
    /// </summary>
    private void PublishImage(Bitmap image)
    {
        // Drawing happens on a clone, so the caller's bitmap stays unmarked and remains the
        // caller's to dispose. DrawOverlay also sends the cell or total message, clears
        // showFraming and arms the finishing timer when finishRequested is set, so every publish
        // can trigger these.
        Bitmap p = (Bitmap)image.Clone();
        System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(p);

        DrawOverlay(g);
        // Saved as bmpN.JPG in the working folder and announced as 'VIEWBMP:lane|N.JPG'. N runs
        // through 1..10 and wraps, so the file after bmp10.JPG overwrites bmp1.JPG.
        p.Save(Path.Combine(app.RutaTrabajo, "bmp" + snapshotIndex.ToString() + ".JPG"), System.Drawing.Imaging.ImageFormat.Jpeg);
        g.Dispose();
        p.Dispose();

        app.SendMessage(MessageKeys.jv(), "VIEWBMP:" + app.Puesto.ToString() + "|" + snapshotIndex.ToString() + ".JPG");
        snapshotIndex++;
        if (snapshotIndex > 10)
            snapshotIndex = 1;
    }
    /// <summary>
    /// Se invoca cuando hay una nueva imagen proveniente de la camara
    /// </summary>
    public void OnImageCaptured(IFrameSource frameSource, Frame frame, double fps)
    {
        // The bitmap is now kept as the reference or disposed by the handler, so the frame's own
        // reference to it is dropped.
        OnImageCapturedBmp(frame.Image);
        frame.Image = null;
    }

    /// <summary>
    /// Se invoca cuando hay una nueva imagen proveniente de la camara
    /// </summary>
    public void OnImageCapturedBmp(Bitmap bm)
    {
        // A frame is dropped while another is being handled, and also once currentTarget has
        // passed the last cell.
        if (!processingFrame && currentTarget <= (target.DianasH * target.DianasV))
        {
            processingFrame = true;
            bufferImage = bm;

            BitmapData t = null, o = null;

            Bitmap referenceCopy = null;
            // The first frame of a session becomes the reference and is shown; nothing is
            // analysed.
            if (referenceImage == null)
            {
                referenceImage = bufferImage;
                referenceFlag = 1;
                PublishImage(referenceImage);
            }
            else
            {
                try
                {
                    // currentImage is the new frame and bufferImage the old reference. A clone of
                    // the reference is kept in case the new frame is not adopted.
                    currentImage = bufferImage;
                    if (target.Depuracion)
                    {
                        // Draws a fake impact on the new frame before its pixels are read.
                        DrawDebugSpot();
                    }
                    bufferImage = referenceImage;
                    referenceCopy = (Bitmap)referenceImage.Clone();
                    // Pixel work assumes 640 x 480 frames. Locking as Format32bppRgb gives one int
                    // per pixel, with red, green and blue in the low three bytes that the masks
                    // read.
                    imageSize = new Size(640, 480);
                    t = currentImage.LockBits(new Rectangle(0, 0, imageSize.Width, imageSize.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppRgb);
                    o = bufferImage.LockBits(new Rectangle(0, 0, imageSize.Width, imageSize.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppRgb);
                    // Reference pixels go into diffPixels and new pixels into cameraPixels.
                    // FindImpact turns diffPixels into the difference, which is then written back
                    // over the old reference bitmap.
                    Marshal.Copy(o.Scan0, diffPixels, 0, imageSize.Width * imageSize.Height);
                    Marshal.Copy(t.Scan0, cameraPixels, 0, imageSize.Width * imageSize.Height);
                    FindImpact();
                    Marshal.Copy(diffPixels, 0, o.Scan0, imageSize.Width * imageSize.Height);

                    currentImage.UnlockBits(t);
                    t = null;

                    bufferImage.UnlockBits(o);
                    o = null;

                    // Swap: the new frame becomes the reference, and currentImage now holds the
                    // difference image in the old reference bitmap. The restore further down only
                    // happens on quiet frames, so after a shot the frame showing the hole stays
                    // the reference and the hole is not found again.
                    referenceImage = currentImage;
                    currentImage = bufferImage;
                    bufferImage = null;

                    if (impact.Valoracion)
                    {
                        bool badp = false;
                        System.Drawing.PointF pp = target.DistanciaPuntosProyectada(impact.Centro, new System.Drawing.PointF(targetCenters[currentTarget - 1].X, targetCenters[currentTarget - 1].Y));
                        Color outline = shooterColor;
                        // With a deviation limit, a shot at a distance of maxDeviation or more is
                        // marked black and not saved. For example, limit 10 and pp (6, 8) give a
                        // distance of 10, which is a miss.
                        if (maxDeviation > 0)
                        {
                            double distance = Math.Sqrt(pp.X * pp.X + pp.Y * pp.Y);
                            badp = distance >= maxDeviation;
                            if (badp)
                            {
                                outline = Color.Black;
                            }
                        }
                        // Both kept and missed shots get a mark.
                        marks.Add(new ImpactMark(impact.rect, outline));
                        if (!badp)
                        {
                            app.SendMessage(MessageKeys.ka(), MessageKeys.ko());
                            // The record takes every shot data key, the cell number, the match id,
                            // the offsets from the cell centre and the target's score at the
                            // current tolerance.
                            PlayerRecord disparo = new PlayerRecord();

                            disparo.Arma(shotData.Arma.Clave()); // ARMA
                            disparo.Distancia(shotData.Distancia.Clave()); // DISTANCIA
                            disparo.Luz(shotData.Luz.Clave()); // LUZ
                            disparo.Municion(shotData.Municion.Clave()); // MUNICION
                            disparo.Optica(shotData.Optica.Clave()); // OPTICA
                            disparo.Posicion(shotData.Posicion.Clave()); // POSICION
                            disparo.Propulsion(shotData.Propulsion.Clave()); // PROPULSION
                            disparo.Temperatura(shotData.Temperatura.Clave()); // TEMPERATURA
                            disparo.Tirador(shotData.Tirador.Clave()); // TIRADOR
                            disparo.Viento(shotData.Viento.Clave()); // VIENTO
                            disparo.CodBlanco(shotData.Diana.Clave().Clave()); // CODBLANCO
                            disparo.Modalidad(shotData.Modalidad.Clave()); // MODALIDAD
                            disparo.Presion(shotData.Presion.Clave()); // PRESION

                            disparo.DShot((int)currentTarget); // DSHOT
                            disparo.IdJornada(idJornada);
                            disparo.Horizontal(pp.X);
                            disparo.Vertical(pp.Y);
                            // Deviation is the straight-line distance sqrt(x*x + y*y), rounded to
                            // 10 decimals.
                            disparo.Desvio((float)Math.Round(Math.Sqrt(pp.X * pp.X + pp.Y * pp.Y), 10));
                            disparo.Puntuacion(target.Puntuacion(pp, tolerance));
                            disparo.RadioDisparo(tolerance);
                            disparo.ColorTirador(shooterColor.ToArgb()); // COLOR

                            lastScore = disparo.Puntuacion();
                            // Only positive scores count towards the total.
                            if (lastScore > 0)
                            {
                                totalScore = totalScore + lastScore;
                            }

                            // Saved on app.Conexion, which StartCapture leaves open for the whole
                            // session.
                            disparo.Save(app.Conexion, null);

                            shotCount++;
                            // Starts the pause. Frames in the next pauseDelay tenths of a second
                            // are not analysed, and each of them becomes the new reference.
                            pauseTicks = pauseDelay;
                            pauseStart = DateTime.Now;
                            string tt = target.Indicacion(pp, tolerance);
                            if (tt != String.Empty)
                            {
                                app.SendMessage(MessageKeys.jy(), tt);
                            }

                            // The queued text is sent when the pause ends, on single-cell targets.
                            pendingMessage = Strings.LocalizedTextHr();
                            // Alternating: every shot moves on to the next cell, and after the
                            // last cell it wraps to 1 and one round is used. With 3 cells and 2
                            // shots per cell, shots go to cells 1, 2, 3, 1, 2, 3, and the sixth
                            // ends the session.
                            if (alternateTargets)
                            {
                                currentTarget++;

                                if (currentTarget > (target.DianasH * target.DianasV))
                                {
                                    currentTarget = 1;
                                    shotsRemaining--;
                                    if (shotsRemaining <= 0)
                                    {
                                        // Ending: the difference image is dropped and the final
                                        // image published, and its DrawOverlay sees
                                        // finishRequested and arms the finishing timer. The return
                                        // skips clearing processingFrame, so frames are dropped
                                        // until the finishing branch of OnTimerElapsed clears it.
                                        finishRequested = true;
                                        currentImage.Dispose();
                                        currentImage = null;
                                        PublishImage(referenceImage);
                                        return;
                                    }
                                }
                                lastTarget = currentTarget;
                            }
                            else
                            {
                                // Sequential: shotsPerTarget shots on a cell, then the next cell.
                                // With 2 cells and 3 shots each, the third shot moves to cell 2
                                // and the sixth makes currentTarget 3, which ends the session.
                                shotsRemaining--;
                                if (shotsRemaining <= 0)
                                {
                                    currentTarget++;
                                    shotsRemaining = shotsPerTarget;
                                }
                                // Past the last cell: same ending as in the alternating branch.
                                if (currentTarget > (target.DianasH * target.DianasV))
                                {
                                    finishRequested = true;
                                    currentImage.Dispose();
                                    currentImage = null;
                                    PublishImage(referenceImage);
                                    return;
                                }
                                lastTarget = currentTarget;
                            }
                        }
                        else
                        {
                            // A shot beyond maxDeviation gets the same pause and a miss message,
                            // but no record, score or cell change.
                            pauseTicks = pauseDelay;
                            pauseStart = DateTime.Now;
                            app.SendMessage(MessageKeys.jy(), Strings.MissMessage());
                            pendingMessage = Strings.LocalizedTextHr();

                        }

                        // The difference image is no longer needed, and the new reference is shown
                        // with the marks.
                        currentImage.Dispose();
                        currentImage = null;
                        PublishImage(referenceImage);
                    }
                    else
                    {
                        // No shot in this frame: either a pause is running or the frame was quiet.
                        if (pauseTicks > 0)
                        {
                            TimeSpan s = DateTime.Now.Subtract(pauseStart);
                            // Elapsed tenths are computed from the Seconds and Milliseconds parts
                            // of the span. 1.6 s gives 1600 / 100 = 16, which ends a 15-tick
                            // pause.
                            if (((s.Seconds * 1000) + s.Milliseconds) / 100 >= pauseTicks)
                            {
                                pauseTicks = 0;

                                if (pendingMessage != string.Empty)
                                {
                                    // Single-cell targets send the queued text here; multi-cell
                                    // targets get AdvanceTarget's messages instead.
                                    if ((target.DianasH * target.DianasV) == 1)
                                    {
                                        app.SendMessage(MessageKeys.jy(), pendingMessage);
                                        app.SendMessage(MessageKeys.ka(), MessageKeys.kp());
                                    }
                                    pendingMessage = string.Empty;
                                }
                                if ((target.DianasH * target.DianasV) > 1)
                                {
                                    AdvanceTarget();
                                }
                                else
                                {
                                    app.SendMessage(MessageKeys.ka(), MessageKeys.kp());
                                }
                            }
                        }
                        else
                        {
                            // The reference is replaced by the new frame only when the counter
                            // wraps to 0, which is one in every 64 quiet frames (the mask keeps
                            // 0..63). Otherwise the old reference copy is restored, so slow
                            // changes build up against one fixed reference.
                            if (refreshCounter != 0)
                            {
                                referenceImage.Dispose();
                                referenceImage = referenceCopy;
                            }
                            refreshCounter++;
                            refreshCounter = refreshCounter & 0x3f;
                        }
                        currentImage.Dispose();
                        currentImage = null;
                    }
                }
                catch
                {
                    // On failure, any locks are released, both bitmaps are disposed, and the
                    // reference falls back to its copy. The next frame then compares against the
                    // last good reference.
                    try
                    {
                        try
                        {
                            if ((currentImage != null) && (t != null))
                            {
                                currentImage.UnlockBits(t);
                                t = null;
                            }
                            if (currentImage != null)
                            {
                                currentImage.Dispose();
                            }
                            if ((bufferImage != null) && (o != null))
                            {
                                bufferImage.UnlockBits(o);
                                o = null;
                            }
                            if (bufferImage != null)
                            {
                                bufferImage.Dispose();
                            }
                            referenceImage = referenceCopy;
                            referenceCopy = null;
                        }
                        catch
                        {
                        }
                    }
                    finally
                    {
                        currentImage = null;
                        bufferImage = null;

                    }
                }
                finally
                {
                    // The copy of the old reference is kept only when it became the reference.
                    if (referenceCopy != null && referenceCopy != referenceImage)
                    {
                        referenceCopy.Dispose();
                    }
                }
            }
            frameCount++;
            // Cleared on every path except the two session-ending returns above.
            processingFrame = false;
        }
    }

    /// <summary>
    /// Se invoca cuando hay una nueva imagen proveniente de la camara
    /// </summary>
    public void OnImageLeida(IFrameSource frameSource, Frame frame, double fps)
    {
        OnImageLeidaBmp(frame.Image);
        // Any error from clearing the frame's image is ignored.
        try
        {
            frame.Image = null;
        }
        catch
        {
        }
    }

    /// <summary>
    /// Se invoca cuando hay una nueva imagen proveniente de la camara
    /// </summary>
    public void OnImageLeidaBmp(Bitmap bm)
    {
        // Preview frames are ignored while a close is pending.
        if (!closeRequested)
        {
            // showFraming is read before publishing because DrawOverlay clears it. The saved value
            // then becomes closeRequested, so a frame shown with the centres drawn asks
            // RunMessageLoop to close the camera.
            bool u = showFraming;
            try
            {
                PublishImage(bm);
                // A clone is kept as currentImage for ConfirmFraming, and the camera's bitmap is
                // disposed. Errors in this frame are ignored.
                currentImage = (Bitmap)bm.Clone();
                bm.Dispose();

                closeRequested = u;
            }
            catch
            {
            }
        }
    }
    /// <summary>
    /// Dibuja el rótulo de los resultados para la visualizacion de camara
    /// </summary>
    /// <param name="g"></param>
    /// <param name="pt"></param>
    private void DrawScoreLabel(Graphics g, Point pt)
    {
        // Picks the side of pt with the most room in the 640 x 480 image, and ties go to top, then
        // right, bottom, left. Near the top (pt.Y < 64), left and right get no room, so the bubble
        // goes above or below.
        List<int> rooms = new List<int>();
        int right;
        int largest;
        int top = pt.Y;
        rooms.Add(top);
        right = 640 - pt.X;
        if (pt.Y < 64)
        {
            right = 0;
        }
        rooms.Add(right);
        int bottom = 480 - pt.Y;
        rooms.Add(bottom);
        int left = pt.X;
        if (pt.Y < 64)
        {
            left = 0;
        }
        rooms.Add(left);
        largest = rooms.Max();
        GraphicsPath p = new GraphicsPath();
        Point o;
        Rectangle box;
        // Each branch builds a 128 x 128 box 30 pixels away from pt with a pointed tail back to
        // pt, and box is where the text is centred. For pt (100, 300), top is 300, right 540,
        // bottom 180 and left 100, so the box goes right at (130, 236).
        if (top == largest)
        {
            o = new Point(pt.X - 64, pt.Y - 158);
            p.AddLine(64 + o.X, 158 + o.Y, 74 + o.X, 128 + o.Y);
            p.AddLine(74 + o.X, 128 + o.Y, 128 + o.X, 128 + o.Y);
            p.AddLine(128 + o.X, 128 + o.Y, 128 + o.X, o.Y);
            p.AddLine(128 + o.X, o.Y, o.X, o.Y);
            p.AddLine(o.X, o.Y, o.X, 128 + o.Y);
            p.AddLine(o.X, 128 + o.Y, 54 + o.X, 128 + o.Y);
            p.AddLine(54 + o.X, 128 + o.Y, 64 + o.X, 158 + o.Y);
            box = new Rectangle(o, new Size(128, 128));
        }
        else if (right == largest)
        {
            o = new Point(pt.X, pt.Y - 64);
            p.AddLine(o.X, 64 + o.Y, 30 + o.X, 54 + o.Y);
            p.AddLine(30 + o.X, 54 + o.Y, 30 + o.X, o.Y);
            p.AddLine(30 + o.X, o.Y, 158 + o.X, o.Y);
            p.AddLine(158 + o.X, o.Y, 158 + o.X, 128 + o.Y);
            p.AddLine(158 + o.X, 128 + o.Y, 30 + o.X, 128 + o.Y);
            p.AddLine(30 + o.X, 128 + o.Y, 30 + o.X, 74 + o.Y);
            p.AddLine(30 + o.X, 74 + o.Y, o.X, 64 + o.Y);
            box = new Rectangle(pt.X + 30, pt.Y - 64, 128, 128);
        }
        else if (bottom == largest)
        {
            o = new Point(pt.X - 64, pt.Y);
            p.AddLine(64 + o.X, o.Y, 74 + o.X, 30 + o.Y);
            p.AddLine(74 + o.X, 30 + o.Y, 128 + o.X, 30 + o.Y);
            p.AddLine(128 + o.X, 30 + o.Y, 128 + o.X, 158 + o.Y);
            p.AddLine(128 + o.X, 158 + o.Y, o.X, 158 + o.Y);
            p.AddLine(o.X, 158 + o.Y, o.X, 30 + o.Y);
            p.AddLine(o.X, 30 + o.Y, 54 + o.X, 30 + o.Y);
            p.AddLine(54 + o.X, 30 + o.Y, 64 + o.X, o.Y);
            box = new Rectangle(pt.X - 64, pt.Y + 30, 128, 128);
        }
        else
        {
            o = new Point(pt.X - 158, pt.Y - 64);
            p.AddLine(158 + o.X, 64 + o.Y, 128 + o.X, 74 + o.Y);
            p.AddLine(128 + o.X, 74 + o.Y, 128 + o.X, 128 + o.Y);
            p.AddLine(128 + o.X, 128 + o.Y, o.X, 128 + o.Y);
            p.AddLine(o.X, 128 + o.Y, o.X, o.Y);
            p.AddLine(o.X, o.Y, 128 + o.X, o.Y);
            p.AddLine(128 + o.X, o.Y, 128 + o.X, 54 + o.Y);
            p.AddLine(128 + o.X, 54 + o.Y, 158 + o.X, 64 + o.Y);
            box = new Rectangle(pt.X - 158, pt.Y - 64, 128, 128);
        }

        Region rg = new Region(p);
        // Translucent white fill (alpha 200) under a 3-pixel black outline.
        SolidBrush b = new SolidBrush(Color.FromArgb(200, 255, 255, 255));

        g.FillRegion(b, rg);
        b.Dispose();
        rg.Dispose();
        Pen pen = new Pen(Brushes.Black, 3);
        g.DrawPath(pen, p);
        pen.Dispose();
        p.Dispose();

        Font ft = new Font(Labels.qc(-1902776916), 90.0f, GraphicsUnit.Pixel);
        // A score of 0 or less shows as '-'.
        string s = lastScore > 0 ? lastScore.ToString() : "-";

        SizeF w = g.MeasureString(s, ft);
        // The measured height is reduced by 20 before centring, which moves the text 10 pixels
        // lower.
        w.Height -= 20;
        g.DrawString(s, ft, Brushes.Black, box.X + (box.Width - w.Width) / 2, box.Y + (box.Height - w.Height) / 2);
        ft.Dispose();
    }
    /// <summary>
    /// Dibuja la visualizacion de camara
    /// </summary>
    /// <param name="g"></param>
    private void DrawOverlay(Graphics g)
    {
        try
        {
            // Drawing is anti-aliased, and the previous smoothing mode is restored afterwards.
            SmoothingMode oPrevSM = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            foreach (ImpactMark u in this.marks)
            {
                // Each mark is drawn as a 16 x 16 figure at the centre of its bounds.
                Rectangle re = new Rectangle((u.Bounds.Right + u.Bounds.Left) / 2 - 8, (u.Bounds.Bottom + u.Bounds.Top) / 2 - 8, 16, 16);
                // Shooter-colour marks get a ring with a cross. Black marks, which are misses
                // beyond the deviation limit, get a red X instead.
                if (u.Outline != Color.Black)
                {
                    Pen p1 = new Pen(u.Outline);
                    Pen p2 = new Pen(u.Outline, 3);

                    g.DrawEllipse(p2, re);
                    g.DrawLine(p1, (re.Left + re.Right) / 2, re.Top - 3, (re.Left + re.Right) / 2, re.Bottom + 3);
                    g.DrawLine(p1, re.Left - 3, (re.Top + re.Bottom) / 2, re.Right + 3, (re.Top + re.Bottom) / 2);

                    p1.Dispose();
                    p2.Dispose();
                }
                else
                {
                    Pen p1 = new Pen(Color.Red, 3);
                    p1.EndCap = LineCap.Round;

                    g.DrawLine(p1, re.Left - 3, re.Top - 3, re.Right + 3, re.Bottom + 3);
                    g.DrawLine(p1, re.Left - 3, re.Bottom + 3, re.Right + 3, re.Top - 3);

                    p1.Dispose();
                }
            }

            // The score bubble points at the newest mark, and is drawn only while a session runs
            // and the last score is not 0.
            if (sessionActive)
            {
                if (lastScore != 0)
                {
                    if (this.marks.Count > 0)
                    {
                        DrawScoreLabel(g, new System.Drawing.Point((this.marks[this.marks.Count - 1].Bounds.Right + this.marks[this.marks.Count - 1].Bounds.Left) / 2, (this.marks[this.marks.Count - 1].Bounds.Bottom + this.marks[this.marks.Count - 1].Bounds.Top) / 2));
                    }
                }
            }

            if (alignmentMode)
            {
                // Share of the 36 alignment cells found; for example, 27 marks give 75.
                double po = Math.Round(100.0 * marks.Count / 36.0, 2);

                Font f = new Font(Labels.qc(-1902776916), 20, GraphicsUnit.Pixel);
                SizeF si = g.MeasureString(po.ToString() + "%", f);
                g.DrawString(po.ToString() + "%", f, Brushes.Black, 640 - si.Width, 0);

                f.Dispose();
            }

            // Framing takes priority over showFraming, and the picked points are drawn as crosses.
            // Unset slots (X = -1) and points at X = 0 are skipped.
            if (framing)
            {
                Pen p = new Pen(Color.Red, 3);
                p.EndCap = LineCap.Round;

                foreach (Point point in framePoints)
                {
                    if (point.X > 0)
                    {
                        g.DrawLine(Pens.Red, point.X - 20, point.Y - 20, point.X + 20, point.Y + 20);
                        g.DrawLine(Pens.Red, point.X - 20, point.Y + 20, point.X + 20, point.Y - 20);
                        g.DrawLine(p, point.X - 20, point.Y - 20, point.X - 10, point.Y - 10);
                        g.DrawLine(p, point.X + 10, point.Y + 10, point.X + 20, point.Y + 20);
                        g.DrawLine(p, point.X - 20, point.Y + 20, point.X - 10, point.Y + 10);
                        g.DrawLine(p, point.X + 10, point.Y - 10, point.X + 20, point.Y - 20);
                    }
                }

                p.Dispose();
            }
            else if (showFraming)
            {
                // After framing, the cell centres are drawn once with the same cross, plus a
                // circle of framingRadius around each framing point when the radius is set. The
                // flag is then cleared.
                Pen p = new Pen(Color.Red, 3);
                p.EndCap = LineCap.Round;

                foreach (Point point in targetCenters)
                {
                    if (point.X > 0)
                    {
                        g.DrawLine(Pens.Red, point.X - 20, point.Y - 20, point.X + 20, point.Y + 20);
                        g.DrawLine(Pens.Red, point.X - 20, point.Y + 20, point.X + 20, point.Y - 20);
                        g.DrawLine(p, point.X - 20, point.Y - 20, point.X - 10, point.Y - 10);
                        g.DrawLine(p, point.X + 10, point.Y + 10, point.X + 20, point.Y + 20);
                        g.DrawLine(p, point.X - 20, point.Y + 20, point.X - 10, point.Y + 10);
                        g.DrawLine(p, point.X + 10, point.Y - 10, point.X + 20, point.Y - 20);
                    }
                }

                if (framingRadius > 0)
                {
                    foreach (Point point in framePoints)
                    {
                        Rectangle r = new Rectangle(point.X - framingRadius, point.Y - framingRadius, 2 * framingRadius, 2 * framingRadius);
                        g.DrawEllipse(Pens.Red, r);
                    }
                }

                p.Dispose();
                showFraming = false;
            }

            g.SmoothingMode = oPrevSM;

            // Multi-cell targets send the current cell during a session. Otherwise the total is
            // sent once it is above 0.
            if (targetCount > 1)
            {
                if (sessionActive)
                    app.SendMessage(MessageKeys.jw(), currentTarget.ToString());
            }
            else if (totalScore > 0)
            {
                app.SendMessage(MessageKeys.jz(), totalScore.ToString());
            }

            // A 1-second one-shot timer runs the finishing branch of OnTimerElapsed. Each publish
            // while finishRequested is set replaces the timer, so the finish comes one second
            // after the last publish.
            if (finishRequested)
            {
                if (timer != null)
                {
                    timer.Close();
                }
                timer = new System.Timers.Timer(1000);
                timer.AutoReset = false;
                timer.Elapsed += OnTimerElapsed;
                timer.Start();
            }


        }
        catch (Exception)
        {
            // The same timer is armed when drawing fails, so an error here does not keep the
            // session from ending.
            if (finishRequested)
            {
                if (timer != null)
                {
                    timer.Close();
                }
                timer = new System.Timers.Timer(1000);
                timer.AutoReset = false;
                timer.Elapsed += OnTimerElapsed;
                timer.Start();
            }
        }
    }
    /// <summary>
    /// Obtiene los puntos de encuadre y comprueba si se pueden utilizar
    /// </summary>
    private void CheckReady()
    {
        // Nothing is reported until the target's framing points exist and are all set, and nothing
        // while framingLocked is true.
        if (framePoints == null)
            return;

        if (framingLocked)
            return;

        foreach (Point p in framePoints)
        {
            if (p.X < 0)
                return;
        }

        // Complete when each of the 13 keys is above 0, so a free target with key -1 never counts
        // as complete. The result only changes the first argument of the message sent.
        dataComplete = (shotData.Arma.Clave() > 0) &&
            (shotData.Diana.Clave().Clave() > 0) &&
            (shotData.Distancia.Clave() > 0) &&
            (shotData.Luz.Clave() > 0) &&
            (shotData.Municion.Clave() > 0) &&
            (shotData.Optica.Clave() > 0) &&
            (shotData.Posicion.Clave() > 0) &&
            (shotData.Propulsion.Clave() > 0) &&
            (shotData.Temperatura.Clave() > 0) &&
            (shotData.Tirador.Clave() > 0) &&
            (shotData.Viento.Clave() > 0) &&
            (shotData.Modalidad.Clave() > 0) &&
            (shotData.Presion.Clave() > 0);

        if (dataComplete)
            app.SendMessage(MessageKeys.jb(), MessageKeys.hz());
        else
            app.SendMessage(MessageKeys.ja(), MessageKeys.hz());

        // freeTarget is set when the target key is -1 and is reported the same way.
        freeTarget = shotData.Diana.Clave().Clave() == -1;
        if (freeTarget)
        {
            app.SendMessage(MessageKeys.jb(), MessageKeys.sh());
        }
        else
        {
            app.SendMessage(MessageKeys.ja(), MessageKeys.sh());
        }
    }
    /// <summary>
    /// Avanza a la nueva diana
    /// </summary>
    private void AdvanceTarget()
    {
        // Sends the current cell number and its prompt texts in one list. It is called at session
        // start and when a pause ends on multi-cell targets.
        List<ParClaveValor<string, string>> lsSalida = new List<ParClaveValor<string, string>>();

        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jw(), currentTarget.ToString()));
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jy(), Strings.LocalizedTextHp()));
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jy(), currentTarget.ToString() + Labels.qc(-1902776912)));
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jy(), Strings.LocalizedTextHr()));
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ka(), MessageKeys.kp()));
        app.SendMessageList(lsSalida);
    }
    /// <summary>
    /// Obtiene la lista de camaras disponibles
    /// </summary>
    private void LoadCameras()
    {
        // Builds the camera list from scratch. First come Touchless cameras whose name matches
        // app.Camara, ignoring case, then add-on types created through their parameterless
        // constructor and matched by ToString(). Touchless matches come first, so one of them is
        // used when both kinds match.
        cameras.Clear();

        foreach (Touchless.Vision.Camera.Camera c in Touchless.Vision.Camera.CameraService.AvailableCameras)
        {
            if (String.Compare(c.Name, app.Camara, true) == 0)
                cameras.Add(c);
        }

        foreach (Type t in app.CameraAddOns)
        {
            IEsniperCamera ec = (IEsniperCamera)t.GetConstructor(Type.EmptyTypes).Invoke(null);
            if (ec != null)
            {
                if (String.Compare(ec.ToString(), app.Camara, true) == 0)
                    cameras.Add(ec);
            }
        }

        // 0 when anything matched, otherwise -1.
        cameraIndex = -1;
        if (cameras.Count > 0)
            cameraIndex = 0;
    }
    /// <summary>
    /// Detiene el componente de la camara
    /// </summary>
    private void StopCamera()
    {
        CloseCamera();
    }
    /// <summary>
    /// Anula los puntos de encuadre
    /// </summary>
    private void ResetPoints()
    {
        // (-1,-1) is the unset marker that CheckReady, SetFramePoint, ConfirmFraming and
        // DrawOverlay test. framePoints must exist; centres are reset only when they have been
        // computed.
        for (int i = 0; i < framePoints.Length; i++)
        {
            framePoints[i] = new Point(-1, -1);
        }
        if (targetCenters != null)
        {
            for (int i = 0; i < targetCenters.Length; i++)
            {
                targetCenters[i] = new Point(-1, -1);
            }
        }
    }
    /// <summary>
    /// Inicia el encuadre a la diana
    /// </summary>
    private void StartFraming()
    {
        // A Touchless capture still open on the selected camera blocks framing. CloseCamera clears
        // frameSource, which lets this check pass again.
        if (frameSource != null)
        {
            if (frameSource.Camera == cameras[cameraIndex])
            {
                return;
            }
        }

        // Old points and centres are cleared, and the host gets the framing prompt from the
        // target, so a target must be loaded.
        ResetPoints();

        List<ParClaveValor<string, string>> lsSalida = new List<ParClaveValor<string, string>>();
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.ia()));
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.hz()));
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jb(), MessageKeys.ib()));
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.ic()));
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.id()));
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jf(), target.IndicacionEncuadre));

        app.SendMessageList(lsSalida);

        // Marks are cleared and a blank 640 x 480 image is published so the old picture is
        // replaced.
        marks.Clear();
        Bitmap b = new Bitmap(640, 480);

        PublishImage(b);
        b.Dispose();

        // Any camera is closed before the preview opens, and closeRequested is cleared so
        // OnImageLeidaBmp does not ignore the first preview frames.
        framing = true;
        currentImage = null;
        CloseCamera();
        closeRequested = false;
        OpenPreviewCamera();
    }
    /// <summary>
    /// Coloca un punto en la imagen de la ultima captura
    /// </summary>
    /// <param name="point">Punto de la imagen</param>
    private void SetFramePoint(System.Drawing.Point point)
    {
        // Works only during framing. A click within 50 pixels on both axes of a set point moves
        // that point; otherwise it fills the first unset slot, and when all slots are set it is
        // ignored. With (100, 100) set, (130, 140) moves it and (200, 100) takes a new slot. A
        // point at X = 0 is never moved here.
        if (framing)
        {
            for (int i = 0; i < framePoints.Length; i++)
            {
                System.Drawing.Point p = framePoints[i];
                if ((p.X > 0) && (Math.Abs(p.X - point.X) < 50) && (Math.Abs(p.Y - point.Y) < 50))
                {
                    framePoints[i].X = point.X;
                    framePoints[i].Y = point.Y;
                    return;
                }
            }

            for (int i = 0; i < framePoints.Length; i++)
            {
                System.Drawing.Point p = framePoints[i];
                if (p.X < 0)
                {
                    framePoints[i].X = point.X;
                    framePoints[i].Y = point.Y;
                    return;
                }
            }
        }
    }
    /// <summary>
    /// Confirma el encuadre a la diana enviando la coordenadas recogidas
    /// </summary>
    private void ConfirmFraming()
    {
        // The preview is closed first. currentImage must hold the last preview frame, which is
        // published and disposed at the end.
        CloseCamera();

        List<ParClaveValor<string, string>> lsSalida;

        bool allPointsSet = true;
        // If any point is unset, all points are cleared and no centres are computed.
        foreach (Point p in framePoints)
        {
            if (p.X < 0)
            {
                ResetPoints();
                allPointsSet = false;
                break;
            }
        }

        lsSalida = new List<ParClaveValor<string, string>>();

        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jf(), string.Empty));
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.ib()));
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jb(), MessageKeys.ia()));

        app.SendMessageList(lsSalida);

        if (allPointsSet)
        {
            // The centres come from the target's geometry applied to the picked points.
            targetCenters = target.CentrosDianas(framePoints);

            framingRadius = -1;
            double d = target.RadioEncuadre;
            if (d > 0)
            {
                // The radius is RadioEncuadre times the distance from the first centre to the
                // first framing point. RadioEncuadre 0.1 with centre (320, 240) and point (20,
                // 240) gives 0.1 * 300 = 30 pixels.
                framingRadius = (int)Math.Round(d * Math.Sqrt((targetCenters[0].X - framePoints[0].X) * (targetCenters[0].X - framePoints[0].X) + (targetCenters[0].Y - framePoints[0].Y) * (targetCenters[0].Y - framePoints[0].Y)));
            }

            showFraming = true;
        }

        // framing is cleared before publishing so that DrawOverlay takes the showFraming branch
        // and draws the centres once.
        framing = false;
        CheckReady();
        PublishImage(currentImage);
        currentImage.Dispose();
    }
    /// <summary>
    /// Inicializa los parámetros de disparo para iniciar la captura de impactos
    /// </summary>
    private void StartCapture()
    {

        int d, m, a;

        List<ParClaveValor<string, string>> lsSalida;
        // Shots per cell must be set first; otherwise the host gets an error and nothing starts.
        if (shotsPerTarget == 0)
        {
            app.SendMessage(MessageKeys.jc(), Strings.LocalizedTextHi());
            return;
        }

        tolerance = 0;
        try
        {
            // Half the input, kept within 1..10: 5 gives 2.5, 30 gives 10, and 1 gives 1.
            tolerance = toleranceInput / 2;
            tolerance = Math.Max(1, Math.Min(tolerance, 10));
        }
        catch
        {
            app.SendMessage(MessageKeys.jc(), Strings.LocalizedTextSf());
            return;
        }

        // A Touchless capture still open on the selected camera makes this a no-op.
        if (frameSource != null)
        {
            if (frameSource.Camera == cameras[cameraIndex])
            {
                return;
            }
        }

        CloseCamera();
        // Reset here, then raised by LoadPreviousShots for stored shots.
        shotCount = 0;

        DateTime h = DateTime.Now.Date;
        d = h.Day;
        m = h.Month;
        a = h.Year;

        // Opened only if needed and then left open for the session. Shots are saved on it, and the
        // finishing branch closes it.
        if ((app.Conexion.State & ConnectionState.Open) != ConnectionState.Open)
            app.Conexion.Open();

        // Looks up today's match id by day, month and year. 0 means there is none, so a new record
        // is saved.
        idJornada = MatchRecord.FindId(d, m, a, app.Conexion, null);

        if (idJornada == 0)
        {
            MatchRecord jornada = new MatchRecord();
            jornada.Dia(d);
            jornada.Mes(m);
            jornada.Anio(a);
            // Period numbers come from the month. For August (8): Trimestre 1 + 7/3 = 3,
            // Cuatrimestre 1 + 7/4 = 2, Semestre 1 + 7/6 = 2.
            jornada.Trimestre((1 + (m - 1) / 3));
            jornada.Cuatrimestre((1 + (m - 1) / 4));
            jornada.Semestre((1 + (m - 1) / 6));

            jornada.Save(app.Conexion, null);

            idJornada = jornada.Id();
        }

        totalScore = 0;
        marks.Clear();
        lastScore = 0;

        if (timer != null)
        {
            timer.Close();
        }
        // A 500 ms one-shot timer, started only if previous shots load. Its first tick runs the
        // starting branch because startRequested is set below.
        timer = new System.Timers.Timer(500);
        timer.AutoReset = false;
        timer.Elapsed += OnTimerElapsed;

        lsSalida = new List<ParClaveValor<string, string>>();
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.hz()));
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.ia()));
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.kj()));
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.kd()));
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.kf()));
        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.kk()));
        if (alternateTargets)
            lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.ic()));
        else
            lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jb(), MessageKeys.ic()));

        lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jb(), MessageKeys.id()));

        pendingMessage = string.Empty;

        // Counters start at the first cell; LoadPreviousShots then moves them past any stored
        // shots.
        currentTarget = 1;
        lastTarget = 0;
        shotsRemaining = shotsPerTarget;

        targetCount = target.DianasH * target.DianasV;

        // On failure, the list turns into an error response and the timer is never started.
        if (!LoadPreviousShots())
        {
            lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jb(), MessageKeys.hz()));
            lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.id()));
            lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.ic()));
            lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jb(), MessageKeys.ia()));
            lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jc(), Strings.LocalizedTextHo()));
            app.SendMessageList(lsSalida);
        }
        else
        {
            lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jz(), totalScore.ToString()));
            app.SendMessageList(lsSalida);
            // The total so far is sent first, then the start is armed.
            startRequested = true;

            timer.Start();
        }
    }
    /// <summary>
    /// Carga los disparos ya registrados de la diana
    /// </summary>
    /// <returns></returns>
    private bool LoadPreviousShots()
    {
        DbCommand dcCom;
        DbDataReader drR;
        int nShot;
        PlayerRecord disparo;

        // Reads this target's stored shots with no incident code, in DShot order, on the
        // connection StartCapture opened, and moves the counters past them. Each row adds to
        // shotCount, and positive scores go into totalScore.
        DbConnection dc = app.Conexion;
        dcCom = dc.CreateCommand();

        dcCom.CommandText = Labels.qc(-1902776955) + target.CodBlanco.ToString() + " AND CodIncidencia IS NULL ORDER BY dshot";
        drR = dcCom.ExecuteReader();
        nShot = 0;
        totalScore = 0;
        try
        {
            while (drR.Read())
            {
                disparo = new PlayerRecord(drR);

                shotCount++;
                // Any stored row in alternating mode makes the method return false, so
                // StartCapture refuses to start.
                if (alternateTargets)
                {
                    drR.Close();
                    return false;
                }

                if (disparo.Puntuacion() > 0)
                    totalScore = totalScore + disparo.Puntuacion();

                // Rows are grouped by DShot. A new value moves to the next cell with one shot
                // already used; the same value uses one more shot. With 3 shots per cell and rows
                // for DShot 1, 1, 1, 2, three rows leave shotsRemaining at 0, and the fourth moves
                // to cell 2 with 2 left.
                if (nShot == 0)
                {
                    nShot = disparo.DShot();
                }

                if (nShot != disparo.DShot())
                {
                    shotsRemaining = shotsPerTarget - 1;
                    currentTarget++;
                    lastTarget++;
                    nShot = disparo.DShot();
                }
                else
                {
                    shotsRemaining--;
                }
            }
            drR.Close();
            // A cell used up by the last rows moves on: rows 1, 1, 1 with 3 shots per cell leave
            // cell 2 with 3 shots.
            if (shotsRemaining <= 0)
            {
                shotsRemaining = shotsPerTarget;
                currentTarget++;
                lastTarget++;
            }
        }
        catch
        {

        }
        // Also reached after a reading error, with the counts gathered so far.
        return true;
    }
    /// <summary>
    /// Se invoca al vencer el temporizador: inicia o termina el ciclo de captura
    /// </summary>
    private void OnTimerElapsed(object source, ElapsedEventArgs e)
    {
        // Runs on a thread-pool thread each time the one-shot timer fires. It takes the starting
        // branch when startRequested is set, otherwise the finishing branch when finishRequested
        // is set. Errors are reported to the host, with the inner message when there is one.
        try
        {
            if (startRequested)
            {
                frameCount = 1;
                startRequested = false;
                finishRequested = false;

                // All cells are already used (for example, after a resume), so the timer, started
                // again, ends the session without opening the camera.
                if (currentTarget > (target.DianasH * target.DianasV))
                {
                    finishRequested = true;
                    timer.Start();
                    return;
                }

                // Both images are cleared so the first captured frame becomes the reference.
                currentImage = null;
                referenceImage = null;
                timer.Enabled = false;

                List<ParClaveValor<string, string>> lsSalida = new List<ParClaveValor<string, string>>();
                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.ki()));
                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.kd()));
                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.kg()));
                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.ke()));

                // Frames are let in again and the score bubble is enabled.
                processingFrame = false;
                sessionActive = true;

                shooterColor = shotData.ColorTirador;

                // Multi-cell targets send their cell prompt at once through AdvanceTarget;
                // single-cell targets add the prompt to this list.
                if ((target.DianasH * target.DianasV) > 1)
                {
                    AdvanceTarget();
                }
                else
                {
                    lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jy(), Strings.LocalizedTextHr()));
                    lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ka(), MessageKeys.kp()));
                }

                app.SendMessageList(lsSalida);

                // No pause, and the refresh counter at 0, so the first quiet frame replaces the
                // reference.
                pauseTicks = 0;
                refreshCounter = 0;
                OpenCaptureCamera();
            }
            else if (finishRequested)
            {
                // Finishing branch: the session is marked inactive and the camera is closed.
                sessionActive = false;
                finishRequested = false;

                List<ParClaveValor<string, string>> lsSalida = new List<ParClaveValor<string, string>>();
                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jb(), MessageKeys.ki()));
                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jb(), MessageKeys.kd()));
                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jb(), MessageKeys.kg()));
                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jb(), MessageKeys.ke()));
                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jb(), MessageKeys.kj()));
                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jb(), MessageKeys.kd()));
                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jb(), MessageKeys.kf()));
                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jb(), MessageKeys.kk()));

                CloseCamera();

                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.ic()));
                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.id()));

                timer.Enabled = false;

                // When shots were taken, the Incidentes row whose IdInci equals the target key is
                // marked finished.
                if (shotCount > 0)
                {
                    DbCommand dcCom;
                    DbConnection dc = app.Conexion;
                    dcCom = dc.CreateCommand();

                    dcCom.CommandText = "UPDATE Incidentes SET Finalizado = 'T' WHERE IdInci = " + shotData.Diana.Clave().Clave().ToString();
                    dcCom.ExecuteNonQuery();
                }
                // Precision is computed with classCode only when useClassCode is set, and with 0
                // otherwise.
                target.CalculaPrecision(useClassCode ? classCode : 0);

                // When shots were taken, the target is unloaded: points and centres are cleared
                // and the target key is reset to 0.
                if (shotCount > 0)
                {
                    ResetPoints();

                    target = null;
                    targetCenters = null;

                    shotData.Diana = new ParClaveValor<ParClaveValor<int, Color>, string>(new ParClaveValor<int, Color>(0, Color.White), string.Empty);

                    lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ih(), "F"));
                }

                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jy(), Strings.LocalizedTextHs()));
                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ka(), MessageKeys.kl()));

                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jx(), "F"));
                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.kh(), "F"));

                app.SendMessageList(lsSalida);

                // processingFrame is cleared here because the session-ending returns in
                // OnImageCapturedBmp leave it set. shotsPerTarget and maxDeviation must be sent
                // again before the next session.
                processingFrame = false;
                shotsPerTarget = 0;
                maxDeviation = 0;

                // The last reference is shown with its marks and then released.
                if (referenceImage != null)
                {
                    PublishImage(referenceImage);

                    referenceImage.Dispose();
                    referenceImage = null;
                }

                GC.Collect();
                // When shots were taken the points were reset, so CheckReady returns at once.
                // Otherwise it reports on the target that is still loaded, and one more message
                // follows for it.
                CheckReady();

                if (target != null)
                    app.SendMessage(MessageKeys.jb(), MessageKeys.ia());

                // Closes the connection that StartCapture opened.
                app.Conexion.Close();
            }
        }
        catch (Exception ex)
        {
            if (ex.InnerException != null)
            {
                app.SendMessage(MessageKeys.jc(), ex.Message + "\r\n" + ex.InnerException.Message);
            }
            else
            {
                app.SendMessage(MessageKeys.jc(), ex.Message);
            }
        }
    }
    /// <summary>
    /// Cancela el ciclo de captura
    /// </summary>
    private void CancelCapture()
    {
        // A finish already pending makes this a no-op.
        if (finishRequested)
        {
            return;
        }

        startRequested = false;
        finishRequested = true;
        capturing = false;
        sessionActive = false;

        // With shotCount at 0, the finishing branch neither marks the target finished nor unloads
        // it.
        shotCount = 0;

        if (timer != null)
        {
            timer.Close();
        }
        // The finishing branch runs one second later.
        timer = new System.Timers.Timer(1000);
        timer.AutoReset = false;
        timer.Elapsed += OnTimerElapsed;
        timer.Start();
    }
    /// <summary>
    /// Envia la diana y las tarjetas
    /// </summary>
    private void LoadSelection(string seleccion)
    {
        // 'Q' loads the target named by shotData.Diana's key, and 'T' loads the shooter card. Any
        // other value only reruns CheckReady at the end.
        if (seleccion == "Q")
        {
            DianaBase dbDiana = null;

            // Key -1 is loaded without the database, and 0 loads nothing and takes the error path
            // below. Any other key is loaded through app.Conexion, which is set on DianaBase and
            // closed afterwards.
            if (shotData.Diana.Clave().Clave() == -1)
            {
                dbDiana = DianaBase.CargarDiana(shotData.Diana.Clave().Clave());
            }
            else if (shotData.Diana.Clave().Clave() != 0)
            {
                try
                {
                    app.Conexion.Open();
                    DianaBase.Conexion = app.Conexion;
                    dbDiana = DianaBase.CargarDiana(shotData.Diana.Clave().Clave());
                }
                finally
                {
                    if ((app.Conexion.State & ConnectionState.Open) == ConnectionState.Open)
                    {
                        app.Conexion.Close();
                    }
                }
            }

            List<ParClaveValor<string, string>> lsSalida = new List<ParClaveValor<string, string>>();
            if (dbDiana != null)
            {
                if (target != null)
                {
                    // A target of a different class resets shotsPerTarget to 0, so SHOTS must be
                    // sent again.
                    if (dbDiana.GetType() != target.GetType())
                    {
                        shotsPerTarget = 0;
                    }
                }

                target = dbDiana;
                // framePoints is sized to the new target's framing mark count with every slot
                // unset. Old centres are reset but kept.
                framePoints = new Point[target.PuntosEncuadre];
                ResetPoints();

                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jb(), MessageKeys.ia()));
                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.ib()));
                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.hz()));
                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.sh()));

                totalScore = 0;
                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jz(), totalScore.ToString()));
            }
            else
            {
                // Failure: framing points are dropped, so CheckReady returns at once, and both the
                // target key and the target are cleared.
                framePoints = null;

                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.ia()));
                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.ib()));
                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.hz()));
                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.sh()));

                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jc(), Strings.LocalizedTextHj()));
                shotData.Diana = new ParClaveValor<ParClaveValor<int, Color>, string>(new ParClaveValor<int, Color>(0, Color.White), string.Empty);
                target = null;

                lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ih(), "F"));
            }
            app.SendMessageList(lsSalida);
        }
        else if (seleccion == "T")
        {
            ShooterRecord dbTarjeta = null;
            try
            {
                app.Conexion.Open();

                // The card is loaded from the TTiro key on a connection that is closed in finally.
                dbTarjeta = new ShooterRecord(shotData.TTiro.Clave(), app.Conexion);
            }
            finally
            {
                if ((app.Conexion.State & ConnectionState.Open) == ConnectionState.Open)
                {
                    app.Conexion.Close();
                }
            }

            ApplyCard(dbTarjeta);
        }

        CheckReady();
    }
    /// <summary>
    /// Cambia el tamaño de referencia de los impactos
    /// </summary>
    /// <param name="side">Numero de pixeles del lado de referencia</param>
    private void SetReferenceSize(int side)
    {
        // Side squared: 12 gives 144, the default.
        referenceSize = side * side;
    }
    /// <summary>
    /// Termina el ciclo de captura
    /// </summary>
    private void FinishCapture()
    {
        // Unlike CancelCapture, this keeps shotCount and does not check for a pending finish. The
        // finishing branch therefore marks and unloads the target when shots were taken.
        finishRequested = true;
        capturing = false;
        startRequested = false;

        sessionActive = false;

        if (timer != null)
        {
            timer.Close();
        }
        timer = new System.Timers.Timer(1000);
        timer.AutoReset = false;
        timer.Elapsed += OnTimerElapsed;
        timer.Start();
    }
    /// <summary>
    /// Cambia el umbral de deteccion de impactos
    /// </summary>
    /// <param name="level">Nuevo nivel</param>
    private void SetThresholdLevel(int level)
    {
        // threshold = 50 - level. Level 10 gives 40, so seeds need 55, filled pixels 160, and
        // impacts an average of 45.
        threshold = 50 - level;
        // Only the first rule named TAMAÑO gets the new limit of threshold + 15, and the cast
        // requires it to be a ThresholdCondition.
        foreach (ImpactRule rule in rules)
        {
            if (rule.GetPropertyName() == "TAMAÑO")
            {
                ((ThresholdCondition)rule).SetThreshold(threshold + 15);
                break;
            }
        }
    }
    /// <summary>
    /// Activa o cancela el alineamiento de la camara
    /// </summary>
    private void ToggleAlignment()
    {
        // Turning the check off unloads the target like the finishing branch does: camera closed,
        // points and centres cleared, target key reset to 0.
        if (alignmentMode)
        {
            alignmentMode = false;
            sessionActive = false;

            CloseCamera();

            ResetPoints();

            target = null;
            targetCenters = null;

            shotData.Diana = new ParClaveValor<ParClaveValor<int, Color>, string>(new ParClaveValor<int, Color>(0, Color.White), string.Empty);
            List<ParClaveValor<string, string>> lsSalida = new List<ParClaveValor<string, string>>();
            lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ih(), "F"));
            lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.ja(), MessageKeys.sh()));
            lsSalida.Add(new ParClaveValor<string, string>(MessageKeys.jb(), MessageKeys.ia()));
            app.SendMessageList(lsSalida);

            processingFrame = false;

            GC.Collect();
            CheckReady();
            return;
        }
        else
        {
            // Turning the check on needs targetCenters with at least two centres for the size, and
            // 36 for the patches.
            alignmentMode = true;
        }

        processingFrame = false;
        // Patch side is a third of the horizontal gap between the first two centres: X values 300
        // and 390 give 30.
        alignmentSize = (targetCenters[1].X - targetCenters[0].X) / 3;

        // When this returns early on an open Touchless capture, alignmentMode has already been
        // set.
        if (frameSource != null)
        {
            if (frameSource.Camera == cameras[cameraIndex])
            {
                return;
            }
        }

        CloseCamera();
        app.SendMessage(MessageKeys.ja(), MessageKeys.ia());

        OpenAlignmentCamera();

    }
    /// <summary>
    /// Inicia la captura para comprobar la precisión de la vision artificial
    /// </summary>
    private void OpenAlignmentCamera()
    {
        try
        {
            // Opens the camera at 640 x 480 and 10 fps with the alignment handlers, after showing
            // the camera's settings dialogs.
            currentImage = null;
            if (cameras[cameraIndex] is Touchless.Vision.Camera.Camera)
            {
                Touchless.Vision.Camera.Camera camera = (Touchless.Vision.Camera.Camera)cameras[cameraIndex];
                SetFrameSource(new CameraFrameSource(camera));
                frameSource.Camera.CaptureWidth = 640;
                frameSource.Camera.CaptureHeight = 480;
                frameSource.Camera.Fps = 10;
                this.frameSource.NewFrame += new Action<IFrameSource, Frame, double>(this.OnImageAjuste);
                // The properties dialog runs on its own thread, so frame capture starts without
                // waiting for it. Errors starting it are ignored.
                try
                {
                    Thread t = new Thread(frameSource.Camera.ShowPropertiesDialog);
                    t.Start();
                }
                catch
                { }
                this.frameSource.StartFrameCapture();
            }
            else if (cameras[cameraIndex] is IEsniperCamera)
            {
                IEsniperCamera ec = (IEsniperCamera)cameras[cameraIndex];
                ec.Width = 640;
                ec.Height = 480;
                ec.Fps = 10;
                ec.OnNewImage += new Action<Bitmap>(this.OnImageAjusteBmp);
                // Add-ons that need parameters show their dialog first. Console cameras use the
                // message connection and this lane.
                if (ec.NeedsParameters)
                {
                    if (ec is IESniperConsoleCamera)
                    {
                        try
                        {
                            app.ConexionMsg.Open();
                            ((IESniperConsoleCamera)ec).ShowParameterDialog(app.Puesto, app.ConexionMsg);
                        }
                        finally
                        {
                            if ((app.ConexionMsg.State & ConnectionState.Open) == ConnectionState.Open)
                            {
                                app.ConexionMsg.Close();
                            }
                        }
                    }
                    else
                    {
                        ec.ShowParameterDialog();
                    }
                }

                // Errors from the configuration dialog are ignored, so the camera still starts.
                try
                {
                    if (ec is IESniperConsoleCamera)
                    {
                        ((IESniperConsoleCamera)ec).ShowCameraConfiguration(app.Puesto, app.ConexionMsg);
                    }
                    else
                    {
                        ec.ShowCameraConfiguration();
                    }
                }
                catch
                {
                }
                ec.Start();
                this.cameraRunning = true;
            }
        }
        catch (Exception ex)
        {
            app.SendMessage(MessageKeys.jc(), ex.Message);
            Console.WriteLine(ex.Message);
        }
    }
    /// <summary>
    /// Se invoca cuando hay una nueva imagen proveniente de la camara
    /// </summary>
    public void OnImageAjuste(IFrameSource frameSource, Frame frame, double fps)
    {
        OnImageAjusteBmp(frame.Image);
    }

    /// <summary>
    /// Se invoca cuando hay una nueva imagen proveniente de la camara
    /// </summary>
    public void OnImageAjusteBmp(Bitmap bm)
    {
        if (!processingFrame)
        {
            // bufferImage is an unpatched clone, and DrawAlignmentPatches pastes patches into
            // currentImage before LockBits. The clone's pixels act as the reference and the
            // patched frame's pixels as camera pixels, so differences appear only where a pasted
            // patch differs from what was there.
            processingFrame = true;
            BitmapData t = null, o = null;

            try
            {
                currentImage = bm;
                bufferImage = (Bitmap)currentImage.Clone();
                imageSize = new Size(640, 480);

                DrawAlignmentPatches();

                o = bufferImage.LockBits(new Rectangle(0, 0, imageSize.Width, imageSize.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppRgb);
                t = currentImage.LockBits(new Rectangle(0, 0, imageSize.Width, imageSize.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppRgb);
                Marshal.Copy(o.Scan0, diffPixels, 0, imageSize.Width * imageSize.Height);
                Marshal.Copy(t.Scan0, cameraPixels, 0, imageSize.Width * imageSize.Height);
                FindAlignmentImpacts();

                bufferImage.UnlockBits(o);
                o = null;

                currentImage.UnlockBits(t);
                t = null;

                // The unpatched clone is published with the marks found and the percentage.
                PublishImage(bufferImage);

                bufferImage.Dispose();
                bufferImage = null;
                currentImage.Dispose();
                currentImage = null;
            }
            catch (Exception ex)
            {
                app.SendMessage(MessageKeys.jc(), ex.Message);
                try
                {
                    try
                    {
                        if ((currentImage != null) && (t != null))
                        {
                            currentImage.UnlockBits(t);
                            t = null;
                        }
                        if (currentImage != null)
                        {
                            currentImage.Dispose();
                        }
                        if ((bufferImage != null) && (o != null))
                        {
                            bufferImage.UnlockBits(o);
                            o = null;
                        }
                        if (bufferImage != null)
                        {
                            bufferImage.Dispose();
                        }
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    currentImage = null;
                    bufferImage = null;

                }
            }
            processingFrame = false;
        }
    }
    /// <summary>
    /// Puntos de ajuste de la camara
    /// </summary>
    private void DrawAlignmentPatches()
    {
        int c, f, i, j, l;

        // For each of the 6 x 6 cells, at index i + 6j in targetCenters, an alignmentSize square
        // is copied onto the square centred on the cell. The source lies below and to the right of
        // a centre in the same 3 x 3 block. That centre is the block's first one (3c + 18f), moved
        // one cell right when the column within the block is 2 and one row down when the row
        // within the block is 2.
        System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(currentImage);

        for (i = 0; i < 6; i++)
        {
            for (j = 0; j < 6; j++)
            {
                int k = i % 3;
                int h = j % 3;
                // For i = 2 and j = 4: k = 2 so a = 1, h = 1 so l = 0, c = 0 and f = 1. That gives
                // source centre 1 + 18 = 19 (column 1, row 3) for cell 26 (column 2, row 4).
                int a = k / 2;
                l = h / 2;
                c = i / 3;
                f = j / 3;
                Rectangle rs = new Rectangle(0, 0, alignmentSize, alignmentSize);
                if (a == 0)
                {
                    if (l == 0)
                    {
                        // The source square starts alignmentSize pixels right of and below the
                        // chosen centre.
                        rs.X = targetCenters[3 * c + 18 * f].X + alignmentSize;
                        rs.Y = targetCenters[3 * c + 18 * f].Y + alignmentSize;
                    }
                    else
                    {
                        rs.X = targetCenters[6 + 3 * c + 18 * f].X + alignmentSize;
                        rs.Y = targetCenters[6 + 3 * c + 18 * f].Y + alignmentSize;
                    }
                }
                else
                {
                    if (l == 0)
                    {
                        rs.X = targetCenters[1 + 3 * c + 18 * f].X + alignmentSize;
                        rs.Y = targetCenters[1 + 3 * c + 18 * f].Y + alignmentSize;
                    }
                    else
                    {
                        rs.X = targetCenters[7 + 3 * c + 18 * f].X + alignmentSize;
                        rs.Y = targetCenters[7 + 3 * c + 18 * f].Y + alignmentSize;

                    }
                }

                Rectangle rt = new Rectangle(targetCenters[(i) + ((j) * 6)].X - alignmentSize / 2, targetCenters[(i) + ((j) * 6)].Y - alignmentSize / 2, alignmentSize, alignmentSize);

                g.DrawImage(bufferImage, rt, rs, GraphicsUnit.Pixel);
            }
        }
    }
    /// <summary>
    /// Busca la localización de los puntos de ajuste de la camara
    /// </summary>
    private void FindAlignmentImpacts()
    {
        int i = 0;
        int igual;
        int c;
        PuntoImpacto pa;
        string pattern;
        int rojoEst, verdeEst, azulEst;
        int rojoCam, verdeCam, azulCam;
        int rojoDif, verdeDif, azulDif;
        int minimo = threshold + 15;

        // Marks are rebuilt on every alignment frame, one per cell whose impact passes.
        marks.Clear();

        // Same per-pixel difference as FindImpact: a pixel with two channels differing by under 40
        // is zeroed.
        while (i < diffPixels.Length)
        {
            rojoEst = (diffPixels[i] & 0xff0000) >> 16;
            verdeEst = (diffPixels[i] & 0x00ff00) >> 8;
            azulEst = (diffPixels[i] & 0x0000ff);
            rojoCam = (cameraPixels[i] & 0xff0000) >> 16;
            verdeCam = (cameraPixels[i] & 0x00ff00) >> 8;
            azulCam = (cameraPixels[i] & 0x0000ff);

            rojoDif = (rojoEst > rojoCam) ? rojoEst - rojoCam : rojoCam - rojoEst;
            verdeDif = (verdeEst > verdeCam) ? verdeEst - verdeCam : verdeCam - verdeEst;
            azulDif = (azulEst > azulCam) ? azulEst - azulCam : azulCam - azulEst;

            igual = 0;

            if (rojoDif < 40) igual++;
            if (verdeDif < 40) igual++;
            if (azulDif < 40) igual++;

            if (igual >= 2)
            {
                rojoDif = 0;
                verdeDif = 0;
                azulDif = 0;
            }

            diffPixels[i++] = (rojoDif << 16) + (verdeDif << 8) + azulDif;
        }

        // Only each cell's exact centre pixel is tested as a seed, with a strongest channel of at
        // least threshold + 15. Centres must lie inside the image.
        foreach (Point p in targetCenters)
        {
            c = p.X + imageSize.Width * p.Y;

            if (Math.Max(diffPixels[c] & 0x0000ff, Math.Max((diffPixels[c] & 0x00ff00) >> 8, (diffPixels[c] & 0xff0000) >> 16)) >= minimo)
            {
                rojoEst = (diffPixels[c] & 0xff0000) >> 16;
                verdeEst = (diffPixels[c] & 0x00ff00) >> 8;
                azulEst = (diffPixels[c] & 0x0000ff);

                pa = new PuntoImpacto(p.X, p.Y, rojoEst, verdeEst, azulEst);
                this.FillImpact(p.X, p.Y, pa);
                // Here an impact goes on to the rules if either the average or the relative size
                // passes, whereas FindImpact requires both.
                if ((pa.BMedio >= (threshold + 5)) || (pa.TamRel(referenceSize) > 0.18f))
                {
                    pa.TamMedio = referenceSize;
                    pattern = string.Empty;
                    foreach (ImpactRule rule in this.rules)
                    {
                        rule.Evaluate(pa);
                        if (rule.Evaluate())
                        {
                            pattern = pattern + "T";
                        }
                        else
                        {
                            pattern = pattern + "F";
                        }
                    }
                    // Each matching pattern adds a red mark, and DrawOverlay shows their count out
                    // of 36.
                    if (validPatterns.Contains(pattern))
                    {
                        marks.Add(new ImpactMark(pa.rect, Color.Red));
                    }
                }
            }
        }
    }
    private bool SaveImage(string path)
    {
        // Stores the file at path in a separate database named by the literal connection string,
        // as a row keyed by the path. The old row is deleted and a new one inserted with the
        // file's bytes. Returns false on any error, including a missing file, and finally closes
        // the connection if it is still open.
        System.Data.SqlClient.SqlConnection cn = null;
        try
        {
            cn = new System.Data.SqlClient.SqlConnection("Data Source=.\\SQLEXPRESS;AttachDbFilename=Imagenes.mdf;Integrated Security=True;User Instance=True");
            cn.Open();
            System.Data.SqlClient.SqlCommand cm = new System.Data.SqlClient.SqlCommand("DELETE FROM IMAGEN WHERE ID = @ID", cn);
            cm.Parameters.AddWithValue("@ID", path);

            cm.ExecuteNonQuery();

            // The @ID parameter added for the delete stays on the command and is used again by the
            // insert.
            cm.CommandText = "INSERT INTO IMAGEN(ID, IMAGEN) VALUES(@ID,@BMP)";
            cm.Parameters.AddWithValue("@BMP", File.ReadAllBytes(path));

            cm.ExecuteNonQuery();

            cn.Close();

            // The host gets the lane number only after both statements succeed.
            app.SendMessage(MessageKeys.iz(), app.Puesto.ToString());

            return true;
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            if ((cn != null) && ((cn.State & ConnectionState.Open) == ConnectionState.Open))
                cn.Close();
        }
    }

    private void SendLists()
    {
        // The cast requires app.Conexion to be a SqlConnection. Each call below sends its own list
        // for one table, with table and column names from Labels; three of them go through
        // SendVisibleList.
        System.Data.SqlClient.SqlConnection cn = (System.Data.SqlClient.SqlConnection)app.Conexion;

        try
        {
            cn.Open();

            SendList(MessageKeys.ji(), Labels.qc(-1902777294), Labels.qc(-1902777338), Labels.qc(-1902779675), cn);
            SendList(MessageKeys.jj(), Labels.qc(-1902777321), Labels.qc(-1902777242), Labels.qc(-1902777230), cn);
            SendList(MessageKeys.jk(), Labels.qc(-1902777278), Labels.qc(-1902777260), Labels.qc(-1902777278), cn);
            SendList(MessageKeys.jm(), Labels.qc(-1902776406), Labels.qc(-1902776395), Labels.qc(-1902779117), cn);
            SendList(MessageKeys.jn(), Labels.qc(-1902776442), Labels.qc(-1902776428), Labels.qc(-1902779117), cn);
            SendList(MessageKeys.jo(), Labels.qc(-1902776345), Labels.qc(-1902776330), Labels.qc(-1902776381), cn);
            SendList(MessageKeys.jq(), Labels.qc(-1902776531), Labels.qc(-1902776514), Labels.qc(-1902779117), cn);
            SendVisibleList(MessageKeys.js(), Labels.qc(-1902776571), Labels.qc(-1902776553), Labels.qc(-1902776571), cn);
            SendList(MessageKeys.jt(), Labels.qc(-1902776451), Labels.qc(-1902776499), Labels.qc(-1902779117), cn);
            SendVisibleList(MessageKeys.ju(), Labels.qc(-1902776481), Labels.qc(-1902776494), Labels.qc(-1902776643), cn);
            SendList(MessageKeys.jl(), Labels.qc(-1902776691), Labels.qc(-1902776673), Labels.qc(-1902779117), cn);
            SendVisibleList(MessageKeys.jp(), Labels.qc(-1902776597), Labels.qc(-1902776591), Labels.qc(-1902776637), cn);
            SendList(MessageKeys.jr(), Labels.qc(-1902776623), Labels.qc(-1902776797), Labels.qc(-1902779117), cn);
        }
        finally
        {
            if ((cn.State & ConnectionState.Open) == ConnectionState.Open)
                cn.Close();
        }
    }

    private void SendList(string key, string table, string idColumn, string textColumn, System.Data.SqlClient.SqlConnection cn)
    {
        // Reads every row of the table in ORDEN order and sends one 'id|text' entry per row under
        // key; id 3 gives '3|' followed by the text. The id column must convert to an integer.
        System.Data.SqlClient.SqlCommand cm = new System.Data.SqlClient.SqlCommand("SELECT * FROM " + table + " ORDER BY ORDEN", cn);
        System.Data.SqlClient.SqlDataReader dr = cm.ExecuteReader();
        List<ParClaveValor<string, string>> ls = new List<ParClaveValor<string, string>>();

        while (dr.Read())
        {
            ls.Add(new ParClaveValor<string, string>(key, Convert.ToInt32(dr[idColumn]) + "|" + dr[textColumn].ToString()));
        }
        dr.Close();
        app.SendMessageList(ls);
    }

    private void SendVisibleList(string key, string table, string idColumn, string textColumn, System.Data.SqlClient.SqlConnection cn)
    {
        // Same query and output as SendList, but the table must also have a Visible column.
        System.Data.SqlClient.SqlCommand cm = new System.Data.SqlClient.SqlCommand("SELECT * FROM " + table + " ORDER BY ORDEN", cn);
        System.Data.SqlClient.SqlDataReader dr = cm.ExecuteReader();
        List<ParClaveValor<string, string>> ls = new List<ParClaveValor<string, string>>();

        while (dr.Read())
        {
            // A row whose Visible is "F" shows "No visible". Any other value shows its text.
            string s = (dr["Visible"].ToString() != "F") ? dr[textColumn].ToString() : "No visible";
            ls.Add(new ParClaveValor<string, string>(key, Convert.ToInt32(dr[idColumn]) + "|" + s));
        }
        dr.Close();
        app.SendMessageList(ls);
    }
}
