// Stand-in for NET_SERVER_EMAILLib, the COM type library of the mail server: nothing on it is called, so it is empty.
namespace NET_SERVER_EMAILLib
{
}
