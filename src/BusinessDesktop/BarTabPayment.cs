/*
 * Declares the partial class BarTabPayment with a public parameterless constructor whose body is
 * empty, so creating an instance needs no arguments and runs no setup of its own.
 */
using CyraRel.Models;
using CyraRel.Utils;
using RalsaZo.Common;
using RalsaZo.DataAccess;
using RalsaZo.Library;
using RalsaZo.Models;
using RalsaZo.Library.Peripherals;
using RalsaZo.Business;
using System.Drawing.Printing;
using System.Runtime.ConstrainedExecution;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using RalsaZo.Library.MercadoPago.Integration.Pix;
using RalsaZo.Library.RalsaZoPaymentRouter;
using RalsaZo.Library.MercadoPago;
using Timer = System.Threading.Timer;
using CyraRel.Properties;
using RalsaZo.Library.TEF;

namespace CyraRel.BusinessDesktop
{
    public partial class BarTabPayment
    {
        public BarTabPayment() { }
    }
}
