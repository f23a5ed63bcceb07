/*
 * Holds one serializable settings model per supported protocol plus the positions of the selected
 * ones, and translates between positions and models. The Names array fixes each protocol's
 * position, and GetModel, GetIndex and the Models sequence all go through it. GetSelectedModel
 * returns the model at the first stored position, or null when none is stored. GetModels returns
 * matches in Names order and skips nulls: positions [4, 0] give the ModbusRtu model and then the
 * CanCanable model, and a repeated position still yields one model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicData;
using Newtonsoft.Json;

namespace MViewer.Connection.Models;

public class ProtocolConfig : IModel
{
    /// <summary>
    /// Order matters: inserting or reordering entries shifts the position of every later protocol
    /// and changes what saved SelectedIndexes refer to.
    /// </summary>
    public static readonly string[] Names = 
    [
        nameof(ModbusRtuConfigModel),
        nameof(ModbusTcpConfigModel),
        nameof(CanConfigModel),
        nameof(Can3ConfigModel),
        nameof(CanCanableConfigModel),
    ];

    public ProtocolConfig()
        : this(new ModbusRtuConfigModel(), new ModbusTcpConfigModel(), new CanConfigModel(), new Can3ConfigModel(), new CanCanableConfigModel(), Array.Empty<int>())
    {
    }

    /// <summary>
    /// Конфигурация протокола
    /// </summary>
    /// <param name="modbusRtuConfig">Конфигурация ModbusRtu</param>
    /// <param name="modbusTcpConfig">Конфигурация ModbusTcp</param>
    /// <param name="canConfig">Конфигурация Can</param>
    /// <param name="can3Config">Конфигурация Can3</param>
    /// <param name="canCanableConfig">Конфигурация CanCanable</param>
    /// <param name="selectedIndexes">Выбранные индексы соединений</param>
    public ProtocolConfig(ModbusRtuConfigModel modbusRtuConfig, ModbusTcpConfigModel modbusTcpConfig,
        CanConfigModel canConfig, Can3ConfigModel can3Config, CanCanableConfigModel canCanableConfig, IEnumerable<int> selectedIndexes)
    {
        ModbusRtuConfig   = modbusRtuConfig;
        ModbusTcpConfig   = modbusTcpConfig;
        CanConfig         = canConfig;
        Can3Config        = can3Config;
        CanCanableConfig  = canCanableConfig;
        // The sequence is copied into a new list, so later changes to the caller's sequence do not
        // reach this config.
        SelectedIndexes   = selectedIndexes.ToList();
    }

    /// <summary>
    /// Each protocol model sits in its own property, which the Models sequence and GetModel pick by
    /// name through the Names array.
    /// </summary>
    [JsonProperty]
    public ModbusRtuConfigModel ModbusRtuConfig { get; set; }

    [JsonProperty]
    public ModbusTcpConfigModel ModbusTcpConfig { get; set; }

    [JsonProperty]
    public CanConfigModel CanConfig { get; set; }

    [JsonProperty]
    public Can3ConfigModel Can3Config { get; set; }

    [JsonProperty]
    public CanCanableConfigModel CanCanableConfig { get; set; }

    /// <summary>
    /// Индексы выбранных соединений
    /// </summary>
    [JsonProperty]
    public List<int> SelectedIndexes { get; set; }

    /// <summary>
    /// Built anew on each enumeration from the current property values, so a replaced property is
    /// seen on the next call; a name with no matching case yields null.
    /// </summary>
    private IEnumerable<IProtocolModel> Models => Names.Select(x => x switch
    {
        nameof(ModbusRtuConfigModel)   => ModbusRtuConfig,
        nameof(ModbusTcpConfigModel)   => ModbusTcpConfig,
        nameof(CanConfigModel)         => CanConfig,
        nameof(Can3ConfigModel)        => Can3Config,
        nameof(CanCanableConfigModel)  => CanCanableConfig,
        _                              => (IProtocolModel)null
    });

    /// <summary>
    /// Получение индекса соединения предоставленной модели
    /// </summary>
    public static int GetIndex(string modelName) => Names.IndexOf(modelName);

    /// <summary>
    /// Получение индекса соединения предоставленной модели
    /// </summary>
    public int GetIndex(IProtocolModel model) => Models.IndexOf(model);

    /// <summary>
    /// Получение выбранных моделей соединения
    /// </summary>
    public IProtocolModel GetSelectedModel() => SelectedIndexes.Count == 0 ? null : GetModel(SelectedIndexes[0]);

    /// <summary>
    /// Получение модели соединения по предоставленному индексу
    /// </summary>
    public IProtocolModel GetModel(int index)
    {
        // Out-of-range positions such as -1 or 5 return null instead of throwing.
        if (index < 0 || index >= Names.Length) return null;
        return Names[index] switch
        {
            nameof(ModbusRtuConfigModel)  => ModbusRtuConfig,
            nameof(ModbusTcpConfigModel)  => ModbusTcpConfig,
            nameof(CanConfigModel)        => CanConfig,
            nameof(Can3ConfigModel)       => Can3Config,
            nameof(CanCanableConfigModel) => CanCanableConfig,
            _                             => (IProtocolModel)null
        };
    }

    /// <summary>
    /// Получение выбранных моделей соединения
    /// </summary>
    public IProtocolModel[] GetSelectedModels() => GetModels(SelectedIndexes.ToArray());

    /// <summary>
    /// Получение моделей соединений по списку предоставленных индексов
    /// </summary>
    public IProtocolModel[] GetModels(int[] indexes) => indexes.Length is 0 ? Array.Empty<IProtocolModel>() : Models.Where((x, index) => x is not null && indexes.Contains(index)).ToArray();

    /// <summary>
    /// Получение моделей всех доступных соединений
    /// </summary>
    public IProtocolModel[] GetModels() => Models.ToArray();
}
