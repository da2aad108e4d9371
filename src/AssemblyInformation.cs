using Brarovo.Front.Api.ElzabCashRegisterPlugin.Attributes;

[assembly: BuildDateTime("24.09.2025")]
