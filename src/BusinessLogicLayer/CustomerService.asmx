<%@ WebService Language="C#" CodeBehind="CustomerService.asmx.cs" Class="TorriRix.DaoTraining.BusinessLogicLayer.CustomerService" %>
