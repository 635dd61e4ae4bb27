<%@ WebService Language="C#" CodeBehind="OrderService.asmx.cs" Class="TorriRix.DaoTraining.BusinessLogicLayer.OrderService" %>
