/*
 * Turns lead data received over the socket into a new customer of the prospect type. Lead fields
 * are copied onto a fresh Customer wrapped in a CustomerModel, and missing currency, carriage,
 * transport and payment references are filled from the database. A series link is attached when
 * one is given. The model then saves itself through the shared context, and Helper.TryCreate runs
 * with the new id before success is acknowledged.
 */
using RalsaNex.ExportFunctions;
using RalsaNex.Utils;
using DynaConnect.JalvovikIO.Requests.Customers;
using ERP.Core.Models;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Components;
using ERP.Domain.DatabaseContextManager;
using ERP.Domain.Utilities.MathExtensions;
using SocketIOClient;
using System;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Threading.Tasks;

namespace RalsaNex.SocketFunctions
{
    class CustomersFunctions
    {
        internal static async Task convertProspect(IEventContext response)
        {
            // Only the main part of the SocketSync payload, a LeadSchema, is used.
            var socketRequest = response.GetValue<SocketSync<RalsaNex.Utils.entities.LeadSchema>>(0).main;

            // The model and the context are both disposable, so the entity and the database
            // connection are released when these blocks end, after the save.
            using (CustomerModel entity = new CustomerModel(new Customer()))
            {
                using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
                {
                    // The customer type id comes from configuration, so which type counts as
                    // "prospect" depends on the settings rather than on the request.
                    var prospectTypeId = AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.CustomerTypes:Prospect");

                    entity.Entity.CustomerTypeId = prospectTypeId;
                    entity.Entity.Name1 = socketRequest.name1;
                    entity.Entity.Name2 = socketRequest.name2;
                    entity.Entity.Name3 = socketRequest.name3;
                    entity.Entity.FiscalCode = socketRequest.fiscalCode;
                    entity.Entity.VatNumber = socketRequest.vatNumber;
                    entity.Entity.PhoneNumber = socketRequest.phoneNumber;
                    entity.Entity.FaxNumber = socketRequest.faxNumber;
                    entity.Entity.Email = socketRequest.email;
                    // Missing values fall back to defaults here: cap becomes "0", and city and
                    // both discounts become 0. The nullable fields without ?? are copied as they
                    // arrive.
                    entity.Entity.Cap = socketRequest.cap ?? "0";
                    entity.Entity.Address = socketRequest.address;
                    entity.Entity.CityId = socketRequest.cityId ?? 0;
                    entity.Entity.Discount1 = socketRequest.discount1 ?? 0;
                    entity.Entity.Discount2 = socketRequest.discount2 ?? 0;
                    entity.Entity.CreditLimit = socketRequest.creditLimit;
                    entity.Entity.BankCreditLimit = socketRequest.bankCreditLimit;
                    entity.Entity.ConaiCeiling = socketRequest.conaiCeiling;
                    entity.Entity.PalletMaxHeight = socketRequest.palletMaxHeight;
                    entity.Entity.UnderTolerancePercent = socketRequest.underTolerancePercent;
                    entity.Entity.OverTolerancePercent = socketRequest.overTolerancePercent;
                    entity.Entity.StandardLabelType = socketRequest.standardLabelType;
                    entity.Entity.StandardLabelQuantity = socketRequest.standardLabelQuantity;
                    entity.Entity.CustomLabelQuantity = socketRequest.customLabelQuantity;
                    entity.Entity.CustomLabelType = socketRequest.customLabelType;
                    entity.Entity.Latitude = socketRequest.latitude;
                    entity.Entity.Longitude = socketRequest.longitude;
                    entity.Entity.Distance = socketRequest.distance;
                    entity.Entity.SalesAgent2Id = socketRequest.salesAgent2Id;
                    entity.Entity.SalesAgentId = socketRequest.salesAgentId;
                    entity.Entity.StatisticalGroupId = socketRequest.customerStatisticalGroupId;
                    // Because ?? evaluates its right side only when the left is null, the
                    // default-currency query runs only if the lead carries no currency id. That
                    // query takes the first non-deleted currency flagged IsDefault.
                    entity.Entity.CurrencyId =
                        (socketRequest.currencyId ?? dbContext.Currencies.Where(x => !x.IsDeleted && x.IsDefault)
                            .FirstOrDefault().Id);

                    // The entity is new and this handler never sets a carriage type, so this
                    // branch fills it with the first non-deleted carriage type. With no ordering,
                    // which row counts as first is up to the database.
                    if (entity.Entity.CarriageTypeId.IsNullOrZero())
                    {
                        entity.Entity.CarriageTypeId = dbContext.CarriageTypes.Where(x => !x.IsDeleted)
                                .FirstOrDefault()
                                .Id;
                    }

                    if (entity.Entity.TransportTypeId.IsNullOrZero())
                    {
                        entity.Entity.TransportTypeId = dbContext.TransportTypes.Where(x => !x.IsDeleted)
                                .FirstOrDefault()
                                .Id;
                    }

                    // The payment method must be filled before the series block below, which
                    // copies it into the CustomerSeries row.
                    if (entity.Entity.PaymentMethodId.IsNullOrZero())
                    {
                        entity.Entity.PaymentMethodId = dbContext.PaymentMethods.Where(x => !x.IsDeleted)
                                .FirstOrDefault()
                                .Id;
                    }

                    // A series link is added only when the lead names a series. It reuses the
                    // lead's agents and the payment method chosen above. DeadlineId is copied as
                    // the new entity holds it, since this handler does not set it.
                    if (socketRequest.seriesId.HasValue)
                    {
                        CustomerSeries data = new CustomerSeries
                        {
                            SeriesId = socketRequest.seriesId.Value,
                            SalesAgentId = socketRequest.salesAgentId,
                            SalesAgent2Id = socketRequest.salesAgent2Id,
                            PaymentMethodId = entity.Entity.PaymentMethodId,
                            DeadlineId = entity.Entity.DeadlineId
                        };

                        entity.Entity.CustomerSeries.Add(data);
                    }

                    var result = entity
                        .Save(dbContext);

                    // A null result from Save is taken as failure and answered with a fixed error
                    // message. Nothing further runs, and TryCreate is not called.
                    if (result == null)
                    {
                        await response.SendAckDataAsync(
                            SocketResponse.error("Errore nella conversione"));
                        return;
                    }
                    else
                    {
                        // TryCreate receives the id assigned by the save, so it must run after
                        // Save. Its result is not checked before success is reported.
                        await Helper.TryCreate(result.Id);
                    }

                }

                // The success acknowledgement is sent after both the context and the model have
                // been disposed.
                await response.SendAckDataAsync(SocketResponse.success(new
                {
                    converted = true
                }));
            }

        }

    }
}
