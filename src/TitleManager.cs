/*
 * Runs the title screen. Each button plays selectSE; three of them load the Main scene, and two of
 * those first set StandAloneManagement.StandAloneFlagment to true or false, which that class reads
 * in the new scene. Start, a coroutine, wires the buttons, finds this machine's IPv4 address
 * through DNS and shows it after the first frame ends. GetIpAddress and the dropdown handler offer
 * another route, listing interfaces in a dropdown whose option indices match _networkInterfaces.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System.Net.NetworkInformation;

using System.Net;
using System.Net.Sockets;

public class TitleManager : MonoBehaviour
{
	[SerializeField]
	private AudioSource selectSE;

	[SerializeField]
	private Button titileButton;
	[SerializeField]
	private Button aloneButton;
	[SerializeField]
	private Button someoneButton;
	[SerializeField]
	private Button exitButton;

	[SerializeField]
	TextMeshProUGUI Ip_txt;
	string _ipAddress;


    [SerializeField]
    private Dropdown _selectNetworkInterfaceDropdown;


    private readonly string _priorityIntafaceName = "";

    /// <summary>
    /// Kept in step with the dropdown options: each entry is added together with its option, so a
    /// dropdown index is also an index here.
    /// </summary>
    private List<NetworkInterfaceData> _networkInterfaces = new List<NetworkInterfaceData>();

	private IEnumerator Start()
	{
		InitButton();

        GetIPAdress_PlanDNS();

        yield return new WaitForEndOfFrame();
        Ip_txt.text = "IP Address: " + _ipAddress;
    }

    void Update()
    {

    }

    private void InitButton()
    {
        titileButton.onClick.AddListener(() => {
            selectSE.Play();
            SceneManager.LoadScene("Main");
        });
        exitButton.onClick.AddListener(() => {
            selectSE.Play();
            ExitButton();
        });

        aloneButton.onClick.AddListener(() =>
        {
            selectSE.Play();
            StandAloneManagement.StandAloneFlagment = true;
            SceneManager.LoadScene("Main");
        });
        someoneButton.onClick.AddListener(() =>
        {
            selectSE.Play();
            StandAloneManagement.StandAloneFlagment = false;
            SceneManager.LoadScene("Main");
        });
    }

    public void ExitButton()
    {
        Application.Quit();
    }

    private void GetIpAddress()
    {
        // Both lists are cleared together so their indices stay aligned.
        _selectNetworkInterfaceDropdown.options.Clear();
        _networkInterfaces.Clear();

        NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
        bool _flag = false;

        foreach (NetworkInterface networkInterface in networkInterfaces)
        {
            IPInterfaceProperties properties = networkInterface.GetIPProperties();
            foreach (var item in properties.UnicastAddresses)
            {
                // This type test sits in the address loop, so it runs per address, skipping every
                // address of loopback and tunnel interfaces.
                if(networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                {
                    continue;
                }
                // Keeps IPv4 addresses only, and drops interfaces named lo or lo0 and any address
                // whose text contains 169.254.
                if(item.Address.AddressFamily.ToString() == "InterNetwork" && networkInterface.Name != "lo" && networkInterface.Name != "lo0" && item.Address.ToString().IndexOf("169.254") == -1)
                {
                    _networkInterfaces.Add(new NetworkInterfaceData(networkInterface.Name, item.Address));
                    _selectNetworkInterfaceDropdown.options.Add(new Dropdown.OptionData(_networkInterfaces[_networkInterfaces.Count - 1].InterfaceName));

                    if(networkInterface.Name == _priorityIntafaceName)
                    {
                        Debug.Log(item.Address);
                        _ipAddress = item.Address.ToString();
                        _selectNetworkInterfaceDropdown.value = _selectNetworkInterfaceDropdown.options.Count - 1;
                        _flag = true;
                    }
                    _selectNetworkInterfaceDropdown.RefreshShownValue();

                }
            }
        }

        // With no interface matched by name, the first listed one is chosen, but only when
        // _ipAddress is the empty string.
        if (!_flag && _selectNetworkInterfaceDropdown.options.Count > 0 && _ipAddress == string.Empty)
        {
            _selectNetworkInterfaceDropdown.value = 0;
            _ipAddress = _networkInterfaces[0].IpAddress.ToString();
        }
    }

    public void OnUpdatedSelectInterfaceDropdownValue()
    {
        Debug.Log( $"Select interface : {_networkInterfaces[_selectNetworkInterfaceDropdown.value].InterfaceName}");
        // Looks up the chosen option by index in _networkInterfaces, which GetIpAddress filled in
        // the same order.
        _ipAddress = _networkInterfaces[_selectNetworkInterfaceDropdown.value].IpAddress.ToString();
    }

    private void GetIPAdress_PlanDNS()
    {
        // Every IPv4 address of the host entry is written in turn, so the last one listed wins;
        // with none, _ipAddress keeps its earlier value.
        foreach (IPAddress address in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
        {
            if (address.AddressFamily == AddressFamily.InterNetwork)
            {
                System.Console.WriteLine("IP Address = " + address);
                _ipAddress = address.ToString();
            }
        }
    }
}
