// the namespaces that AchieveData, CartData, DailyQuest and InstituteInfo import (they hold no types)
namespace Devil.GamePlay { }
