using System;

// Request body of UserController.IAP.
[Serializable]
public class pIAP
{
}
