/*
 * Reports license status and, when given a key, stores it in a license file in the user's roaming
 * application data folder. A supplied key is length-checked, filtered to digits and lowercase
 * letters, and written over that file, but only if the file already exists. A SolverHandle then
 * supplies the status text, device identifier and lease dates. The stored key is read back, and
 * the status code sets the component's message.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;
using TRmath;


namespace TRfemGH
{
    public class TRfemLicense: GH_Component
    {
        
        public TRfemLicense()
          : base("TRfem - LicenseStatus", "TRfemLic",
                 "Manage your TRfem license status.",
                 "TRfem", " Solver")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Your license key", "license key", "Your license key to apply", GH_ParamAccess.item);
            // The key is optional, so the component can report status without changing anything.
            pManager[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("License info", "", "TRfem license information");

            pManager.Register_StringParam("deviceID", "DeviceID", "Your device ID");
            pManager.Register_StringParam("license key", "", "Your license key if present");

            pManager.Register_StringParam("lease start", "", "Lease start");
            pManager.Register_StringParam("lease end", "", "Lease end");
            pManager.Register_StringParam("TRfem version", "version", "TRfem version");
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string key = null;
            DA.GetData(0, ref key);

            // A non-empty key shorter than 40 characters stops here, before the file is touched.
            // Longer keys continue and are filtered below.
            if (key!= null && key.Length>0 && key.Length<40)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "You provided a license key but it's only "+key.Length+" characters long. We need 40.");
                return;
            }

            var licpath = Environment.ExpandEnvironmentVariables(@"%appdata%\TRfem.lic");
            // Writing happens only when a key was given and the license file already exists.
            if (key !=null && key!="" && File.Exists(licpath))
            {
                string newkey = "";
                for (int i = 0; i < key.Length; i++)
                {
                    var ch = key[i];
                    // Keeps only character codes 48 to 57 and 97 to 122, that is, digits and
                    // lowercase a to z. Everything else, uppercase included, is dropped, so
                    // "AB-12cd" becomes "12cd".
                    if (ch>=48 && ch <=122 && (ch <= '9' || ch >= 'a')) newkey += ch.ToString();
                }




                StreamWriter sw = null;
                try
                {
                     // StreamWriter opens the path for overwriting, so the file's previous
                     // contents are replaced by the filtered key.
                     sw = new StreamWriter(licpath);
                    if (sw == null) throw new Exception("Could not write to "+ licpath+ " for unkown reasons.");



                    sw.Write(newkey);
                    sw.Close();
                }
                catch (Exception e)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
                    return;
                }
                finally
                {
                    if (sw != null) sw.Dispose();
                }

                // The filtered key must still be exactly 40 characters; this check comes after the
                // write.
                if (newkey.Length != 40) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "This key doesn't work ... it must have 40 alphanumeric lowercase letters or digits."); return; }

            }




            var solvah = new SolverHandle(new List<string> { });

            if (!solvah.dllfound) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Can't find poissonvol.dll or one of its prerequisites!"); return; }

            Atoms.atoms.Add(new Atom(0, (this.GetType().Name)));

            var licenseStats = solvah.li();

            DA.SetData(0, licenseStats.Item2);
            DA.SetData(1, solvah.macaddress());
            if (File.Exists(licpath))
            {
                using (StreamReader sr = new StreamReader(licpath))
                {
                    // At most 40 characters are read, and a shorter file is padded with NUL
                    // characters. For example, a 12-character file yields 12 characters plus 28
                    // NULs, so this output is always 40 characters long.
                    char[] buff = new char[40];
                    var rres = sr.Read(buff, 0, 40);
                    if (rres < 40) { for (int i = rres; i < 40; i++) buff[i] = (char)0; }
                    DA.SetData(2, new string(buff));
                }
            }
            else DA.SetData(2, "License key file " + licpath + " not found");
            // Both lease dates use the current culture's short date pattern.
            DA.SetData(3, licenseStats.Item3.ToShortDateString());
            DA.SetData(4, licenseStats.Item4.ToShortDateString());

            // Matching "ffline" catches both "Offline" and "offline", and this check takes
            // precedence over the numeric code.
            if(licenseStats.Item2.Contains("ffline") == true)
            {
                this.Message = "offline";
            }
            else
                switch (licenseStats.Item1)
                {
                    // Codes 15 to 17 are Pro states and 18 to 20 Free states; any code outside 15
                    // to 21 clears the message.
                    case 15: this.Message = "Pro Valid"; break;
                    case 16: this.Message = "Pro about to expire"; break;
                    case 17: this.Message = "Pro expired"; break;
                    case 18: this.Message = "Free Valid"; break;
                    case 19: this.Message = "Free about to expire"; break;
                    case 20: this.Message = "Free expired"; break;
                    case 21: this.Message = "This TRfem version is no more supported."; break;
                    default: this.Message = ""; break;
                }
            DA.SetData(5, ghcomponentInfo.version);

            solvah.Close();

        }



        protected override System.Drawing.Bitmap Icon => Trinf.GetIcon("key");




        public override Guid ComponentGuid => new Guid("58ED41DA-B475-4138-BFE0-B22FA543F10E");
    }
}
