namespace PelviRio
{
    partial class frmAgreement
    {
    }
}
