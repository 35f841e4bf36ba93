-- Plan B content: items, item groups, initial items, levels, dialog, character, infos, sounds, animals.
-- Run by SLua.Reset (boot and every load), before the mods (Mods/<mod>/mod.lua run in the same globals afterwards).
-- Models, sprites and sounds are loaded by name (Resources), so the names below only have to be consistent.

-- =====================================================================================================================
-- Helpers
-- =====================================================================================================================

function RGB(r, g, b)
	local c = New("Color")
	c.r = r / 255; c.g = g / 255; c.b = b / 255; c.a = 1
	return c
end

function Vec3(x, y, z)
	local v = New("Vector3")
	v.x = x; v.y = y; v.z = z
	return v
end

function Data(bitNb, valueMax)
	local d = New("CItemData")
	d.bitNb = bitNb; d.valueMax = valueMax
	return d
end

function Model(name)
	local m = New("CAssetModel")
	m.fileName = "Models/" .. name
	return m
end

function Models(...)
	local ms = New("CAssetModels")
	local list = {}
	for i, name in ipairs({...}) do list[i] = Model(name) end
	ms.models = list
	return ms
end

function Sprite(name)
	local s = New("CAssetSprite")
	s.fileName = "Sprites/UI"
	s.spriteName = name
	return s
end

function Material(name)
	local m = New("CAssetMaterial")
	m.fileName = "Materials/" .. name
	return m
end

function Sound(name, volume)
	local clip = New("CAssetAudio")
	clip.fileName = "Sounds/" .. name
	local s = New("CAssetSound")
	s.clips = { clip }
	s.volume = volume or 1
	return s
end

function SoundLooped(name, volume)
	local s = New("CAssetSoundLooped")
	s.fileName = "Sounds/" .. name
	s.volume = volume or 1
	return s
end

function Music(name, bonusMenu)
	local m = New("CAssetMusic")
	m.fileName = "Musics/" .. name
	m.bonus = 1
	m.bonusMenu = { bonusMenu, bonusMenu }
	return m
end

function Cursor(name)
	local t = New("CAssetTexture2D")
	t.fileName = "Cursors/" .. name
	local c = New("CCursor")
	c.textures2D = { t }
	return c
end

-- nb stacks of nbMax containers
function Stacks(nb, nbMax)
	local list = {}
	for i = 1, nb do
		local s = New("CStackInfos")
		s.nbMax = nbMax
		list[i] = s
	end
	return list
end

-- inputs / outputs: { item, nb, item, nb, ... }; duration in seconds (-1: from dataProgress)
function Recipe(duration, inputs, outputs, cityPop)
	local r = New("CRecipe")
	r.duration = duration
	r.cityPop = cityPop or 0
	r:Create(inputs, outputs)
	return r
end

-- New item of a class, with its fields set from a table
function Item(className, fields)
	local item = New(className)
	for k, v in pairs(fields) do item[k] = v end
	return item
end

function Condition(className, fields)
	return Item(className, fields or {})
end

-- =====================================================================================================================
-- Shared assets
-- =====================================================================================================================

GItems.defaultIconsFilename = "Sprites/Items"
GItems.referenceMaterial = Material("Reference")
GItems.containerStructureMaterial = Material("ContainerStructure")
GItems.containerContentMaterial = Material("ContainerContent")

containers = New("CAssetModelsContainers")
containers.models = { Model("container_1"), Model("container_2"), Model("container_3"), Model("container_4") }
GItems.containersModels = { containers }

GItems.decoModelsPerMountain = { Models("deco_rock_1", "deco_rock_2"), Models("deco_lava_1", "deco_lava_2") }

-- =====================================================================================================================
-- Item groups (item bar)
-- =====================================================================================================================

groupFavorites	= Item("CItemUIGroup", { icon = Sprite("group_favorites"), showInItemBar = true })
groupProduction	= Item("CItemUIGroup", { icon = Sprite("group_production"), showInItemBar = true })
groupTransport	= Item("CItemUIGroup", { icon = Sprite("group_transport"), showInItemBar = true })
groupCity		= Item("CItemUIGroup", { icon = Sprite("group_city"), showInItemBar = true })
groupTerraform	= Item("CItemUIGroup", { icon = Sprite("group_terraform"), showInItemBar = true })
groupCreative	= Item("CItemUIGroup", { icon = Sprite("group_creative"), showInItemBar_IfCreative = true })
groupDebug		= Item("CItemUIGroup", { icon = Sprite("group_debug"), showInItemBar_IfDevMode = true, isDebug = true })
groupResources	= Item("CItemUIGroup", { icon = Sprite("group_resources") })	-- containers and ores, listed in the pick popups

GItemsUIGroups.uiGroups = CreateLuaEntityList("CItemUIGroup", {
	favorites = groupFavorites,
	production = groupProduction,
	transport = groupTransport,
	city = groupCity,
	terraform = groupTerraform,
	creative = groupCreative,
	debug = groupDebug,
	resources = groupResources,
})
GItemsUIGroups.itemGroupFavorites = groupFavorites

-- =====================================================================================================================
-- Grounds
-- =====================================================================================================================

dirt = Item("CItem_GroundDirt", { colorItem = RGB(120, 95, 75), hiddenInItemBar = true })
grass = Item("CItem_GroundGrass", { colorItem = RGB(90, 150, 60), colorGroundSpecific = RGB(80, 140, 50), colorGroundSpecific2 = RGB(140, 150, 70), colorGroundSpecificRate = 1, models = Models("grass_1", "grass_2") })
iron = Item("CItem_GroundMineral", { uiGroup = groupResources, colorItem = RGB(170, 90, 60), colorGroundSpecific = RGB(150, 80, 55), colorGroundSpecificRate = 0.8, colorWorld_itemRate = 0.8, quantityMax = 800, models = Models("iron_full"), modelsAlt = Models("iron_medium"), modelsAlt2 = Models("iron_low"), containersModels = containers })

mountain = Item("CItem_GroundMountain", { colorItem = RGB(110, 100, 95), colorGroundSpecific = RGB(100, 95, 90), colorGroundSpecificRate = 1, models = Models("mountain_1", "mountain_2"), modelsAlt = Models("mountain_flat"), modelsAlt2 = Models("mountain_grouped") })
volcano = Item("CItem_GroundMountain", { colorItem = RGB(70, 50, 45), colorGroundSpecific = RGB(60, 40, 35), colorGroundSpecificRate = 1, models = Models("volcano_1"), modelsAlt = Models("volcano_flat"), modelsAlt2 = Models("volcano_grouped") })
mountainDynamite = Item("CItem_GroundMountain", { colorItem = RGB(130, 115, 100), colorGroundSpecific = RGB(120, 110, 100), colorGroundSpecificRate = 1, models = Models("mountain_dynamite"), modelsAlt = Models("mountain_dynamite_flat"), modelsAlt2 = Models("mountain_dynamite_grouped") })

-- =====================================================================================================================
-- Containers and resources
-- =====================================================================================================================

goods = Item("CItem_Intermediary", { uiGroup = groupResources, colorItem = RGB(230, 200, 60), containersModels = containers })
waste = Item("CItem_Intermediary", { uiGroup = groupResources, colorItem = RGB(110, 120, 70), containersModels = containers })
waterTank = Item("CItem_Intermediary", { uiGroup = groupResources, colorItem = RGB(70, 140, 230), containersModels = containers })
food = Item("CItem_Intermediary", { uiGroup = groupResources, colorItem = RGB(240, 150, 60), containersModels = containers })
science = Item("CItem_Intermediary", { uiGroup = groupResources, colorItem = RGB(180, 90, 220), containersModels = containers })
o2 = Item("CItem", { colorItem = RGB(170, 230, 250), containersModels = containers })
sf6 = Item("CItem_Greenhousegas", { uiGroup = groupResources, colorItem = RGB(240, 110, 60) })
nf3 = Item("CItem_Greenhousegas", { uiGroup = groupResources, colorItem = RGB(240, 60, 120) })
multiSelectionDifferent = Item("CItem", { colorItem = RGB(200, 200, 200), hiddenInItemBar = true })

-- =====================================================================================================================
-- Buildings
-- =====================================================================================================================

nei = Item("CItem_ContentNei", { colorItem = RGB(160, 160, 160) })

extractor = Item("CItem_ContentExtractor", { uiGroup = groupProduction, colorItem = RGB(200, 120, 60), isDynamic = true,
	dataProgress = Data(6, 50), stacksInfos = Stacks(1, 4), models = Models("extractor") })
iceExtractor = Item("CItem_ContentIceExtractor", { uiGroup = groupProduction, colorItem = RGB(150, 200, 230),
	dataProgress = Data(10, 1023), stacksInfos = Stacks(1, 4), recipes = { Recipe(10, {}, { waterTank, 1 }) }, models = Models("ice_extractor") })
pumpingStation = Item("CItem_ContentPumpingStation", { uiGroup = groupProduction, colorItem = RGB(60, 120, 200),
	dataProgress = Data(10, 1023), stacksInfos = Stacks(1, 4), recipes = { Recipe(10, {}, { waterTank, 1 }) }, models = Models("pumping_station") })

depot = Item("CItem_ContentDepot", { uiGroup = groupProduction, colorItem = RGB(220, 220, 220), isDynamic = true,
	stacksInfos = Stacks(1, 20), range = 3, nbDrones = 2, nbContainersPerDrone = 1, dronesPosOffset = { Vec3(0.2, 0.1, 0), Vec3(-0.2, 0.1, 0) },
	models = Models("depot"), modelsAlt = Models("arrow_give", "arrow_take", "arrow_balance"), modelsAlt2 = Models("depot_backup") })
dump = Item("CItem_ContentDump", { colorItem = RGB(130, 120, 100), isDynamic = true, stacksInfos = Stacks(1, 40), defaultOldContentStock = depot, wastes = { waste } })
stock = Item("CItem_ContentStock", { uiGroup = groupDebug, colorItem = RGB(180, 180, 170), isDynamic = true, stacksInfos = Stacks(1, 5), models = Models("stock") })
silo = Item("CItem_ContentSilo", { uiGroup = groupProduction, colorItem = RGB(210, 190, 140), isDynamic = true,
	stacksInfos = Stacks(2, 4), itemIn = waterTank, itemOut = food, models = Models("silo") })

field = Item("CItem_ContentField", { colorItem = RGB(190, 170, 80), isDestructibleAuto = true,
	colorsWorldFarm = { RGB(120, 95, 75), RGB(110, 150, 60), RGB(150, 170, 60), RGB(210, 180, 70) },
	dataAge = Data(4, 3), dataAbandonned = Data(2, 2), models = Models("field_0", "field_1", "field_2", "field_3") })
farm = Item("CItem_ContentFarm", { uiGroup = groupProduction, colorItem = RGB(200, 160, 90), isDynamic = true,
	stacksInfos = {}, itemIn = waterTank, itemOut = food, itemField = field, models = Models("farm") })

factory = Item("CItem_ContentFactory", { uiGroup = groupProduction, colorItem = RGB(230, 170, 50),
	dataProgress = Data(10, 1023), stacksInfos = Stacks(2, 4), recipes = { Recipe(10, { iron, 1 }, { goods, 1 }) }, models = Models("factory") })
recycling = Item("CItem_ContentFactory", { uiGroup = groupProduction, colorItem = RGB(120, 170, 80),
	dataProgress = Data(10, 1023), stacksInfos = Stacks(2, 4), recipes = { Recipe(15, { waste, 2 }, { iron, 1 }) }, models = Models("recycling") })
ghgFactory = Item("CItem_ContentFactoryGHG", { uiGroup = groupProduction, colorItem = RGB(240, 90, 60), producesOutputContainers = false,
	dataProgress = Data(10, 1023), stacksInfos = Stacks(1, 4), recipes = { Recipe(20, { iron, 1 }, { sf6, 1 }), Recipe(20, { iron, 1 }, { nf3, 1 }) }, models = Models("ghg_factory") })
labo = Item("CItem_ContentLabo", { uiGroup = groupCity, colorItem = RGB(180, 90, 220), laboIndex = 1, autoShowRecipePick = false,
	dataProgress = Data(10, 1023), stacksInfos = Stacks(2, 4), recipes = { Recipe(-1, { goods, 1 }, { science, 1 }) }, models = Models("labo") })

forest = Item("CItem_ContentForest", { uiGroup = groupTerraform, colorItem = RGB(40, 110, 50), models = Models("tree_1", "tree_2"), modelsDead = Models("tree_dead") })
dam = Item("CItem_ContentDam", { uiGroup = groupTerraform, colorItem = RGB(150, 150, 160), damHeight = 2, isBuildableInWater = true, models = Models("dam") })
damPump = Item("CItem_ContentDamPump", { uiGroup = groupTerraform, colorItem = RGB(120, 140, 170), damHeight = 2, pumpSpeed = 0.01, isBuildableInWater = true, models = Models("dam_pump") })
landmark = Item("CItem_ContentLandmark", { uiGroup = groupCity, colorItem = RGB(240, 240, 240), isDynamic = true, models = Models("landmark") })
shield = Item("CItem_ContentShield", { uiGroup = groupCity, colorItem = RGB(90, 200, 240), isDynamic = true, range = 95, models = Models("shield"), modelGlobal = Model("shield_dome") })
bomb = Item("CItem_ContentBomb", { uiGroup = groupDebug, colorItem = RGB(200, 40, 40), isFree = true })

-- Terraforming
pileOfDirt = Item("CItem_ContentPileOfDirt", { colorItem = RGB(140, 110, 80), hiddenInItemBar = true, models = Models("pile_of_dirt") })
dynamite = Item("CItem_ContentDynamite", { colorItem = RGB(220, 60, 40), hiddenInItemBar = true, itemPileOfDirt = pileOfDirt, models = Models("dynamite") })
terrainLevel = Item("CItem_ContentFlattenTerrain", { colorItem = RGB(160, 140, 120), hiddenInItemBar = true, isLevelingTerrain = true })
terrainSmooth = Item("CItem_ContentFlattenTerrain", { colorItem = RGB(160, 150, 130), hiddenInItemBar = true })
terrainTool = Item("CItem_TerrainTool", { uiGroup = groupTerraform, colorItem = RGB(200, 170, 120), isFree = true, itemDynamite = dynamite, itemPileOfDirt = pileOfDirt,
	soundOnStartModify = Sound("terrain_start", 0.5), soundOnMove = Sound("terrain_move", 0.3), soundOnApply = Sound("terrain_apply", 0.6) })

-- Cities: districts 0 (new hex) to 5 (7 hexes center), see CCity
cityIn = Item("CItem_ContentCityInOut", { uiGroup = groupCity, colorItem = RGB(90, 200, 120), isOut = false, autoShowRecipePick = false,
	dataProgress = Data(10, 1023), stacksInfos = Stacks(3, 4), models = Models("city_supply"), modelsAlt = Models("city_supply_backup"),
	recipes = { Recipe(-1, { goods, 1 }, {}, 0), Recipe(-1, { goods, 1, food, 1, o2, 1 }, {}, 1000) } })
cityOut = Item("CItem_ContentCityInOut", { uiGroup = groupCity, colorItem = RGB(200, 120, 90), isOut = true, autoShowRecipePick = false,
	dataProgress = Data(10, 1023), stacksInfos = Stacks(1, 4), models = Models("city_waste"),
	recipes = { Recipe(-1, {}, { waste, 1 }, 0) } })

cityColor = RGB(210, 210, 220)
cityDeadColor = RGB(90, 90, 95)
city0 = Item("CItem_ContentCity", { preventDestroy = true, preventDrag = true, colorItem = cityColor, models = Models("city_0"), modelsAlt = Models("city_0_labo") })
city1 = Item("CItem_ContentCity", { preventDestroy = true, preventDrag = true, colorItem = cityColor, models = Models("city_1"), modelsAlt = Models("city_1_labo") })
city2 = Item("CItem_ContentCity", { preventDestroy = true, preventDrag = true, colorItem = cityColor, models = Models("city_2"), modelsAlt = Models("city_2_labo") })
city3 = Item("CItem_ContentCity", { preventDestroy = true, preventDrag = true, colorItem = cityColor, models = Models("city_3"), modelsAlt = Models("city_3_labo") })
city4 = Item("CItem_ContentCity", { preventDestroy = true, preventDrag = true, colorItem = cityColor, models = Models("city_4"), modelsAlt = Models("city_4_labo") })
city5 = Item("CItem_ContentCity", { preventDestroy = true, preventDrag = true, colorItem = cityColor, models = Models("city_5_7hexa"), modelsAlt = Models("city_5_labo_7hexa") })
cityDead0 = Item("CItem_ContentCityDead", { colorItem = cityDeadColor, models = Models("city_dead_0") })
cityDead1 = Item("CItem_ContentCityDead", { colorItem = cityDeadColor, models = Models("city_dead_1") })
cityDead2 = Item("CItem_ContentCityDead", { colorItem = cityDeadColor, models = Models("city_dead_2") })
cityDead3 = Item("CItem_ContentCityDead", { colorItem = cityDeadColor, models = Models("city_dead_3") })
cityDead4 = Item("CItem_ContentCityDead", { colorItem = cityDeadColor, models = Models("city_dead_4") })
cityDead5 = Item("CItem_ContentCityDead", { colorItem = cityDeadColor, models = Models("city_dead_5_7hexa") })

-- Space lift: construction site (placed by SSpaceLift) -> space lift (factory near the equator) -> broken space lift
cable = Item("CItem_ContentCable", { colorItem = RGB(60, 60, 70), models = Models("cable_0"), modelsAlt = Models("cable_1"), modelsAlt2 = Models("cable_2") })
spaceliftBroken = Item("CItem_ContentSpaceLiftBroken", { colorItem = RGB(100, 100, 110), isDynamic = true, preventDestroy = true, cable = cable, models = Models("spacelift_broken"), modelGlobal = Model("spacelift_global") })
spacelift = Item("CItem_ContentSpaceLift", { colorItem = RGB(230, 230, 240), is7Hex = true, preventDestroy = true, preventDrag = true, producesOutputContainers = false, autoShowRecipePick = false,
	brokenSpacelift = spaceliftBroken, dataProgress = Data(10, 1023), stacksInfos = Stacks(2, 8),
	recipes = { Recipe(60, { goods, 2, science, 1 }, { shield, 1 }) }, models = Models("spacelift"), modelGlobal = Model("spacelift_global") })
spaceliftBase = Item("CItem_ContentConstructionSite", { colorItem = RGB(200, 200, 120), is7Hex = true, preventDestroy = true, preventDrag = true, producesOutputContainers = false, autoShowRecipePick = false,
	dataProgress = Data(10, 1023), stacksInfos = Stacks(2, 8), recipes = { Recipe(90, { iron, 2, goods, 2 }, { spacelift, 1 }) }, models = Models("spacelift_construction") })

-- Specials
alienShip = Item("CItem_ContentEasterEgg", { uiGroup = groupDebug, colorItem = RGB(120, 240, 120), models = Models("alien_ship") })
racing = Item("CItem_ContentRacing", { uiGroup = groupDebug, colorItem = RGB(250, 200, 0), models = Models("racing_flag") })
beacon = Item("CItem_ContentLua", { uiGroup = groupDebug, colorItem = RGB(255, 120, 200), models = Models("beacon"),
	OnSelectItem_lua = function(coords) print("- Lua item beacon selected at " .. coords.x .. "," .. coords.y) end })

-- =====================================================================================================================
-- Ways, stops and vehicles
-- =====================================================================================================================

road = Item("CItem_Way", { uiGroup = groupTransport, colorItem = RGB(70, 70, 75), wayTypes = 1, isBuiltAsALine = true })
rail = Item("CItem_Way", { uiGroup = groupTransport, colorItem = RGB(150, 150, 155), wayTypes = 2, isBuiltAsALine = true, modelsAlt = Models("rail_end") })
shipway = Item("CItem_WayShip", { uiGroup = groupTransport, colorItem = RGB(240, 200, 40), wayTypes = 4, isFloatable = true, isBuildableInWater = true, models = Models("buoy") })
crossing = Item("CItem_WayCross", { colorItem = RGB(110, 110, 115), wayTypes = 3 })

truck = Item("CItem_Vehicle", { uiGroup = groupTransport, colorItem = RGB(230, 120, 40), wayType = 1, wayDefault = road, models = Models("truck"),
	nbStacks = 1, nbContainersPerStack = 4, speedMax = 1, acceleration = 0.5, accelerationBraking = 1, distSideWay = 0.15, wagonLength = 0.3, frontTargetDist = 0.15,
	soundDeparture = Sound("truck_departure", 0.4) })
train = Item("CItem_Vehicle", { uiGroup = groupTransport, colorItem = RGB(60, 90, 200), wayType = 2, wayDefault = rail, models = Models("locomotive", "wagon"),
	nbStacks = 4, nbContainersPerStack = 2, speedMax = 2, acceleration = 0.3, accelerationBraking = 0.6, distSideWay = 0, wagonLength = 0.35, frontTargetDist = 0.2, canUTurn = false,
	soundDeparture = Sound("train_departure", 0.5) })
containerShip = Item("CItem_Vehicle", { uiGroup = groupTransport, colorItem = RGB(40, 160, 180), wayType = 4, wayShip = shipway, isFloatable = true, models = Models("container_ship"),
	nbStacks = 1, nbContainersPerStack = 14, containerShipStack = true, rideOnNeighbors = true, sinkStacksEmpty = 0, sinkStacksFull = 0.05,
	speedMax = 1.5, acceleration = 0.2, accelerationBraking = 0.4, distSideWay = 0, wagonLength = 0.8, frontTargetDist = 0.4, soundDeparture = Sound("ship_departure", 0.5) })

truckStop = Item("CItem_WayStop", { uiGroup = groupTransport, colorItem = RGB(230, 140, 60), wayTypes = 1, itemVehicle = truck, isDynamic = true,
	modelsAlt = Models("truck_stop_start"), modelsAlt2 = Models("truck_stop_end") })
trainStation = Item("CItem_WayStop", { uiGroup = groupTransport, colorItem = RGB(80, 110, 210), wayTypes = 2, itemVehicle = train, isDynamic = true,
	modelsAlt = Models("station_start"), modelsAlt2 = Models("station_end"), modelsSignal = Models("train_signal") })
port = Item("CItem_WayStop", { uiGroup = groupTransport, colorItem = RGB(40, 170, 190), wayTypes = 4, itemVehicle = containerShip, isDynamic = true, hasWayPath = false,
	isFloatable = true, isBuildableInWater = true, models = Models("port_start", "port_end") })

-- =====================================================================================================================
-- Creative items
-- =====================================================================================================================

water = Item("CItem_Water", { uiGroup = groupCreative, colorItem = RGB(50, 110, 220), isFree = true, quantity = 10, range = 1 })
creativeWaterAdd = Item("CItem_CreativeInstantAction", { uiGroup = groupCreative, colorItem = RGB(60, 130, 240), isFree = true, waterAdded = 1, waterRange = 2 })
creativeWaterRemove = Item("CItem_CreativeInstantAction", { uiGroup = groupCreative, colorItem = RGB(200, 170, 120), isFree = true, waterAdded = -1, waterRange = 2 })
creativeMissile = Item("CItem_CreativeInstantAction", { uiGroup = groupCreative, colorItem = RGB(200, 50, 50), isFree = true, bomb = true })
creativeCityAdd = Item("CItem_CreativeInstantAction", { uiGroup = groupCreative, colorItem = RGB(210, 210, 220), isFree = true, cityCreated = true })
creativeCityRemove = Item("CItem_CreativeInstantAction", { uiGroup = groupCreative, colorItem = RGB(90, 90, 95), isFree = true, cityRemoved = true })
creativePopDouble = Item("CItem_CreativeInstantAction", { uiGroup = groupCreative, colorItem = RGB(120, 220, 120), isFree = true, popChanged_Mod = 1 })
creativeMountain = Item("CItem_CreativeInstantAction", { uiGroup = groupCreative, colorItem = RGB(70, 50, 45), isFree = true, setMountainType = 1 })
creativePaintGrass = Item("CItem_CreativePaintGround", { uiGroup = groupCreative, colorItem = RGB(90, 150, 60), isFree = true, itemGround = grass, range = 2 })
creativeWaterSource = Item("CItem_CreativeOnUpdate", { uiGroup = groupCreative, colorItem = RGB(40, 90, 200), isFree = true, isDynamic = true, waterAdded = 0.01, range = 1, models = Models("water_source") })
depotCreative = Item("CItem_ContentDepotCreative", { uiGroup = groupCreative, colorItem = RGB(250, 220, 120), isFree = true, isDynamic = true,
	stacksInfos = Stacks(1, 20), range = 3, nbDrones = 2, dronesPosOffset = { Vec3(0.2, 0.1, 0), Vec3(-0.2, 0.1, 0) },
	models = Models("depot_creative"), modelsAlt = Models("arrow_give", "arrow_take", "arrow_balance") })

-- =====================================================================================================================
-- Items list (id = index, 0 is empty) and special items
-- =====================================================================================================================

GItems.items = CreateLuaEntityList("CItem", {
	dirt = dirt, grass = grass, iron = iron, mountain = mountain, volcano = volcano, mountainDynamite = mountainDynamite,
	goods = goods, waste = waste, waterTank = waterTank, food = food, science = science, o2 = o2, sf6 = sf6, nf3 = nf3,
	multiSelectionDifferent = multiSelectionDifferent, nei = nei,
	extractor = extractor, iceExtractor = iceExtractor, pumpingStation = pumpingStation,
	depot = depot, dump = dump, stock = stock, silo = silo, field = field, farm = farm,
	factory = factory, recycling = recycling, ghgFactory = ghgFactory, labo = labo,
	forest = forest, dam = dam, damPump = damPump, landmark = landmark, shield = shield, bomb = bomb,
	pileOfDirt = pileOfDirt, dynamite = dynamite, terrainLevel = terrainLevel, terrainSmooth = terrainSmooth, terrainTool = terrainTool,
	cityIn = cityIn, cityOut = cityOut,
	city0 = city0, city1 = city1, city2 = city2, city3 = city3, city4 = city4, city5 = city5,
	cityDead0 = cityDead0, cityDead1 = cityDead1, cityDead2 = cityDead2, cityDead3 = cityDead3, cityDead4 = cityDead4, cityDead5 = cityDead5,
	cable = cable, spaceliftBroken = spaceliftBroken, spacelift = spacelift, spaceliftBase = spaceliftBase,
	alienShip = alienShip, racing = racing, beacon = beacon,
	road = road, rail = rail, shipway = shipway, crossing = crossing,
	truck = truck, train = train, containerShip = containerShip, truckStop = truckStop, trainStation = trainStation, port = port,
	water = water, creativeWaterAdd = creativeWaterAdd, creativeWaterRemove = creativeWaterRemove, creativeMissile = creativeMissile,
	creativeCityAdd = creativeCityAdd, creativeCityRemove = creativeCityRemove, creativePopDouble = creativePopDouble,
	creativeMountain = creativeMountain, creativePaintGrass = creativePaintGrass, creativeWaterSource = creativeWaterSource,
	depotCreative = depotCreative,
}, true)

GItems.itemDirt = dirt
GItems.itemGrass = grass
GItems.itemSF6 = sf6
GItems.itemNF3 = nf3
GItems.itemO2 = o2
GItems.itemFactoryRecycle = recycling
GItems.itemDump = dump
GItems.itemNei = nei
GItems.itemTerrainLevel = terrainLevel
GItems.itemTerrainSmooth = terrainSmooth
GItems.itemDynamite = dynamite
GItems.itemPileOfDirt = pileOfDirt
GItems.spaceliftBase = spaceliftBase
GItems.itemMultiSelectionDifferent = multiSelectionDifferent
GItems.itemsCities = { city0, city1, city2, city3, city4, city5 }
GItems.itemsCitiesDead = { cityDead0, cityDead1, cityDead2, cityDead3, cityDead4, cityDead5 }
GItems.itemsMountain = { mountain, volcano }		-- index = mountain type of the hexes
GItems.normalMountainCount = 1
GItems.mountainVolcanoIndex = 1
GItems.itemMountainDynamite = mountainDynamite

GItems.initialItems = {
	extractor, 6, depot, 10, factory, 2, road, 60, truckStop, 4, truck, 4,
	cityIn, 2, cityOut, 2, landmark, 3, terrainTool, 1, dynamite, 10, pileOfDirt, 10,
}

-- =====================================================================================================================
-- Levels (GGame.level starts at levelNumber 1; the last one ends the game)
-- =====================================================================================================================

level1 = Item("CLevel", { levelNumber = 1, objective = Condition("CCondition_Pop", { population = 20 }),
	unlockItems = { extractor, depot, factory, road, truckStop, truck, cityIn, cityOut, landmark, terrainTool, iron, goods, waste } })
level2 = Item("CLevel", { levelNumber = 2, objective = Condition("CCondition_Warmer", { degrees = 1 }),
	unlockItems = { ghgFactory, recycling, rail, trainStation, train, sf6, nf3 } })
level3 = Item("CLevel", { levelNumber = 3, objective = Condition("CCondition_Pop", { population = 1000 }),
	unlockItems = { iceExtractor, pumpingStation, silo, farm, forest, dam, damPump, shipway, port, containerShip, waterTank, food } })
level4 = Item("CLevel", { levelNumber = 4, objective = Condition("CCondition_Warmer", { degrees = 20 }),
	unlockItems = { labo, shield, science } })
level5 = Item("CLevel", { levelNumber = 5, objective = Condition("CCondition_FinishSpaceLiftRecipe"),
	unlockItems = {} })
level6 = Item("CLevel", { levelNumber = 6, objective = Condition("CCondition_ProduceMultiple", { item = shield, count = 3, itemFactory = spacelift }),
	spaceLift_RecipeIndex = 0, spaceLift_AutodestroyWhenLevelComplete = true, unlockItems = {} })
level7 = Item("CLevel", { levelNumber = 7, objective = Condition("CCondition_EndGame"),
	unlockItems = {} })

GGame.levels = CreateLuaEntityList("CLevel", { level1 = level1, level2 = level2, level3 = level3, level4 = level4, level5 = level5, level6 = level6, level7 = level7 })

-- =====================================================================================================================
-- Characters, dialogs, infos
-- =====================================================================================================================

function Face(name)
	local f = New("FaceElements")
	f.face = Sprite(name .. "_face"); f.mouth = Sprite(name .. "_mouth"); f.eyes = Sprite(name .. "_eyes")
	return f
end

anne = Item("CCharacter", { animate = true, faceTypeElements = { Face("anne_young"), Face("anne_adult"), Face("anne_old") },
	eyeClosed = Sprite("anne_eyes_closed"), mouthClosed = Sprite("anne_mouth_closed") })
GGame.characters = CreateLuaEntityList("CCharacter", { anne = anne })

welcome = Item("CDialog", { character = anne })
GGame.dialogs = CreateLuaEntityList("CDialog", { welcome = welcome })

GGame.infos = CreateLuaEntityList("CInfos", { basics = Item("CInfos", { icon = Sprite("infos_basics") }) })

-- =====================================================================================================================
-- Sounds, musics, cursors, drones, animals, missiles
-- =====================================================================================================================

GAudio.uiOpen = Sound("ui_open", 0.5)
GAudio.uiBack = Sound("ui_back", 0.5)
GAudio.uiClick = Sound("ui_click", 0.4)
GAudio.uiSelect = Sound("ui_select", 0.4)
GAudio.uiUnselect = Sound("ui_unselect", 0.4)
GAudio.uiPause = Sound("ui_pause", 0.5)
GAudio.uiTooltip = Sound("ui_tooltip", 0.2)
GAudio.uiLandmarkPassby = Sound("ui_landmark_passby", 0.3)
GAudio.uiEnhancedViewOn = Sound("ui_enhanced_view_on", 0.4)
GAudio.uiEnhancedViewOff = Sound("ui_enhanced_view_off", 0.4)
GAudio.uiDialogOpen = Sound("ui_dialog_open", 0.5)
GAudio.uiDialogText = Sound("ui_dialog_text", 0.2)
GAudio.uiDialogClose = Sound("ui_dialog_close", 0.5)
GAudio.levelup = Sound("levelup", 0.8)
GAudio.introWoosh = Sound("intro_woosh", 0.8)
GAudio.introWoosh.playableInIntro = true
GAudio.build = Sound("build", 0.6)
GAudio.buildError = Sound("build_error", 0.5)
GAudio.destroy = Sound("destroy", 0.6)
GAudio.destroyExplosion = Sound("destroy_explosion", 0.8)
GAudio.cableBreak = Sound("cable_break", 0.8)
GAudio.missileAppears = Sound("missile_appears", 0.8)
GAudio.missileExplosionShield = Sound("missile_explosion_shield", 1)
GAudio.missileExplosionGround = Sound("missile_explosion_ground", 1)
GAudio.spaceliftExplosion = Sound("spacelift_explosion", 1)
GAudio.sea = SoundLooped("sea", 0.5)
GAudio.droneFlight = SoundLooped("drone_flight", 0.3)
GAudio.spaceliftBaseExplosion = SoundLooped("spacelift_base_explosion", 1)
GAudio.musics = { Music("menu", 10), Music("planet", 0) }

GMouse.cursorDefault = Cursor("default")
GMouse.cursorScroll = Cursor("scroll")
GMouse.cursorScrollInvalid = Cursor("scroll_invalid")
GMouse.cursorBuild = Cursor("build")
GMouse.cursorBuildAnim = Cursor("build_anim")
GMouse.cursorBuildInvalid = Cursor("build_invalid")
GMouse.cursorDelete = Cursor("delete")
GMouse.cursorDeleteAnim = Cursor("delete_anim")
GMouse.cursorResizing = Cursor("resizing")

GDrones.modelDrone = Model("drone")
GDrones.modelDroneSimple = Model("drone_home")

GEnvironmentFX.tractorModel = Model("tractor")
GEnvironmentFX.vehiclesModels = Models("car_1", "car_2")
GEnvironmentFX.animals = CreateLuaEntityList("AnimalInfos", {
	bird = Item("AnimalInfos", { model = Model("bird"), canFly = true, speedMin = 0.5, speedMax = 1, speedControlWalk = 1, speedControlRun = 3,
		sound = Sound("bird", 0.3), soundOnSelect = Sound("bird_select", 0.5) }),
	deer = Item("AnimalInfos", { model = Model("deer"), contentsToSpawnOn = {}, groundsToSpawnOn = { grass, dirt }, temperatureMin = -10, temperatureMax = 40,
		sound = Sound("deer", 0.3), soundOnSelect = Sound("deer_select", 0.5) }),
})

SBomb.assetBombModel = Model("missile")
SBomb.assetFxBombTrail = Model("fx_missile_trail")
SBomb.contentShield = shield
